/*
 * Wraps the engine's filter conditions and filter schema in application-layer types. Each
 * condition subclass builds the matching engine object in its constructor and stores it in the
 * inherited _Condition field, which is all the schema reads from it. FilterSchema collects these
 * engine objects through AddCondition. AddEqualsCondition and AddNotEqualsCondition first pick a
 * condition class from the runtime type of a plain value, then go through the same path.
 * Conditions added after BeginANDCondition join the group it opened, and RemoveEmptyConditions can
 * drop groups that were left without conditions.
 */
using System;
using Database.Columns;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    /// <summary>
    /// Base of the condition wrappers; each subclass sets _Condition in its constructor.
    /// </summary>
    public abstract class BaseCondition
    {
        /// <summary>
        /// The wrapper keeps only this engine object; FilterSchema.AddCondition passes it on, so a
        /// condition carries no other state of its own.
        /// </summary>
        internal Database.TableOperations.Filters.Schemas.BaseCondition _Condition;

        /// <summary>
        /// Protected on an abstract class, so only subclasses call it, and they assign _Condition
        /// after it has run.
        /// </summary>
        protected BaseCondition()
        {

        }
    }

    #region Bool
    public class IsFalse : BaseCondition
    {
        public IsFalse(string colName)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsFalse(colName);
        }
    }

    public class IsTrue : BaseCondition
    {
        public IsTrue(string colName)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsTrue(colName);
        }
    }
    #endregion

    #region Date/Time
    /// <summary>
    /// Each date and time wrapper passes colName and compValue to its engine counterpart unchanged;
    /// the comparison itself happens in the engine.
    /// </summary>
    public class IsDateAfterExclusive : BaseCondition
    {
        public IsDateAfterExclusive(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDateAfterExclusive(colName, compValue);
        }
    }

    public class IsDateAfterInclusive : BaseCondition
    {
        public IsDateAfterInclusive(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDateAfterInclusive(colName, compValue);
        }
    }

    public class IsDateBeforeExclusive : BaseCondition
    {
        public IsDateBeforeExclusive(string colName, DateTime compValue)
        {
            // The engine class names are used exactly as they are spelled.
            _Condition = new Database.TableOperations.Filters.Schemas.IsDateBeforeExclucive(colName, compValue);
        }
    }

    public class IsDateBeforeInclusive : BaseCondition
    {
        public IsDateBeforeInclusive(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDateBeforeInclusive(colName, compValue);
        }
    }

    public class IsDateEqual : BaseCondition
    {
        public IsDateEqual(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDateEqual(colName, compValue);
        }
    }

    public class IsDateNotEqual : BaseCondition
    {
        public IsDateNotEqual(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsDateNotEqual(colName, compValue);
        }
    }

    /// <summary>
    /// The time conditions also take a full DateTime as their comparison value, just like the date
    /// conditions.
    /// </summary>
    public class IsTimeAfterExclusive : BaseCondition
    {
        public IsTimeAfterExclusive(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsTimeAfterExculsive(colName, compValue);
        }
    }

    public class IsTimeAfterInclusive : BaseCondition
    {
        public IsTimeAfterInclusive(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsTimeAfterInclusive(colName, compValue);
        }
    }

    public class IsTimeBeforeExclusive : BaseCondition
    {
        public IsTimeBeforeExclusive(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsTimeBeforeExclusive(colName, compValue);
        }
    }

    public class IsTimeBeforeInclusive : BaseCondition
    {
        public IsTimeBeforeInclusive(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsTimeBeforeInclusive(colName, compValue);
        }
    }
    public class IsTimeEqual : BaseCondition
    {
        public IsTimeEqual(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsTimeEqual(colName, compValue);
        }
    }

    public class IsTimeNotEqual : BaseCondition
    {
        public IsTimeNotEqual(string colName, DateTime compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsTimeNotEqual(colName, compValue);
        }
    }

    #endregion

    #region FilterSchema
    /// <summary>
    /// The conditions form OR-of-AND groups: BeginANDCondition opens a group and AddCondition adds
    /// to the last one.
    /// </summary>
    public class FilterSchema
    {
        /// <summary>
        /// As RemoveEmptyConditions shows, the engine schema exposes Conditions as a list of
        /// groups, and each group has its own Count.
        /// </summary>
        internal Database.TableOperations.Filters.Schemas.FilterSchema _Schema;

        /// <summary>
        /// Starts with a fresh engine schema, so nothing is shared between FilterSchema instances.
        /// </summary>
        public FilterSchema()
        {
            _Schema = new Database.TableOperations.Filters.Schemas.FilterSchema();
        }

        /// <summary>
        /// Begin AND condition.
        /// For other conditions, added afterwards by 'AddCondition(x)' will be considered as an additional connection of the AND connection 
        /// </summary>
        /// <returns></returns>
        public FilterSchema BeginANDCondition()
        {
            // Returns this so calls can be chained, for example
            // schema.BeginANDCondition().AddCondition(a).AddCondition(b) puts a and b in one
            // group.
            _Schema.BeginNewANDCondition();
            return this;
        }

        /// <summary>
        /// Drops groups that hold no conditions, for example a group opened by BeginANDCondition
        /// with nothing added after it. Trace for groups [[a], [], [b, c]]: i=2 is kept, i=1 is
        /// removed and i=0 is kept, leaving [[a], [b, c]].
        /// </summary>
        public void RemoveEmptyConditions()
        {
            // Runs backwards so that RemoveAt does not shift indices still to be checked.
            for (int i = _Schema.Conditions.Count - 1; i >= 0; --i)
            {
                if (_Schema.Conditions[i].Count == 0)
                    _Schema.Conditions.RemoveAt(i);
            }
        }

        /// <summary>
        /// By default, the condition is added to the last active AND condition.
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public FilterSchema AddCondition(BaseCondition condition)
        {
            // Only the wrapped engine object is handed over. A null condition argument throws a
            // NullReferenceException when _Condition is read.
            _Schema.AddCondition(condition._Condition);
            return this;
        }

        public FilterSchema AddEqualsCondition(string columnName, object compareValue)
        {
            // Left unassigned here; every switch branch, including default, assigns it before
            // AddCondition, which satisfies definite assignment.
            BaseCondition condition;
            // The switch matches the exact runtime type, so an int or a double is widened to the
            // long or decimal comparison.
            switch (compareValue)
            {
                case long vLong:
                    condition = new IsLongEqual(columnName, vLong);
                    break;
                case int vInt:
                    condition = new IsLongEqual(columnName, vInt);
                    break;
                case double vDouble:
                    // The explicit cast throws OverflowException for NaN, infinity or a double
                    // outside the decimal range, so such values never reach the condition.
                    condition = new IsDecimalEqual(columnName, (decimal)vDouble);
                    break;
                case decimal vDecimal:
                    condition = new IsDecimalEqual(columnName, vDecimal);
                    break;
                // A DateTime always maps to the date comparison. The time conditions can only be
                // used by passing them to AddCondition directly.
                case DateTime vDate:
                    condition = new IsDateEqual(columnName, vDate);
                    break;
                // A string variable that holds null does not match this type pattern, so it falls
                // through to default.
                case string vText:
                    condition = new IsTextEqual(columnName, vText);
                    break;
                case bool vBool:
                    // Equality on a bool becomes a truth test: false maps to IsFalse.
                    condition = vBool == false ? new IsFalse(columnName) : new IsTrue(columnName);
                    break;
                // Guid.Empty is still a Guid, so it produces IsGuidEqual rather than IsGuidEmpty.
                case Guid vGuid:
                    condition = new IsGuidEqual(columnName, vGuid);
                    break;
                default:
                    // Null and any unhandled type both become IsNull.
                    condition = new IsNull(columnName);
                    break;
            }

            AddCondition(condition);
            return this;
        }

        public FilterSchema AddNotEqualsCondition(string columnName, object compareValue)
        {
            // Uses the same runtime-type dispatch as AddEqualsCondition, but builds the negated
            // condition classes, so the two methods should be changed together.
            BaseCondition condition;
            switch (compareValue)
            {
                case long vLong:
                    condition = new IsLongNotEqual(columnName, vLong);
                    break;
                case int vInt:
                    condition = new IsLongNotEqual(columnName, vInt);
                    break;
                case double vDouble:
                    condition = new IsDecimalNotEqual(columnName, (decimal)vDouble);
                    break;
                case decimal vDecimal:
                    condition = new IsDecimalNotEqual(columnName, vDecimal);
                    break;
                case DateTime vDate:
                    condition = new IsDateNotEqual(columnName, vDate);
                    break;
                case string vText:
                    condition = new IsTextNotEqual(columnName, vText);
                    break;
                case bool vBool:
                    // Reversed on purpose: not equal to false means IsTrue.
                    condition = vBool == false ? new IsTrue(columnName) : new IsFalse(columnName);
                    break;
                case Guid vGuid:
                    condition = new IsGuidNotEqual(columnName, vGuid);
                    break;
                default:
                    // Null and any unhandled type both become IsNotNull, which is the opposite of
                    // the equals default.
                    condition = new IsNotNull(columnName);
                    break;
            }

            AddCondition(condition);
            return this;
        }
    }
    #endregion



    #region GUID

    /// <summary>
    /// The compValue argument is passed to the engine as given.
    /// </summary>
    public class IsGuidEmpty : BaseCondition
    {
        public IsGuidEmpty(string colName, Guid compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsGuidEmpty(colName, compValue);
        }
    }

    public class IsGuidEqual : BaseCondition
    {
        public IsGuidEqual(string colName, Guid compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsGuidEqual(colName, compValue);
        }
    }

    public class IsGuidNotEmpty : BaseCondition
    {
        public IsGuidNotEmpty(string colName, Guid compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsGuidNotEmpty(colName, compValue);
        }
    }

    public class IsGuidNotEqual : BaseCondition
    {
        public IsGuidNotEqual(string colName, Guid compValue)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsGuidNotEqual(colName, compValue);
        }
    }

    #endregion

    #region NULL / Not NULL

    public class IsNotNull : BaseCondition
    {
        public IsNotNull(string colName)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsNotNull(colName);
        }
    }

    public class IsNull : BaseCondition
    {
        public IsNull(string colName)
        {
            _Condition = new Database.TableOperations.Filters.Schemas.IsNull(colName);
        }
    }


    #endregion
}

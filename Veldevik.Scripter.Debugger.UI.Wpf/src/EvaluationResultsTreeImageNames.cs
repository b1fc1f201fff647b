/*
 * Holds the image names used by the evaluation results tree. Each constant's value comes from
 * nameof and so equals its own identifier: renaming a constant also changes the string it carries.
 */
namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Names of the images shown in the evaluation results tree.
    /// </summary>
    public static class EvaluationResultsTreeImageNames
    {
        public const string Error = nameof(Error);

        /// <summary>
        /// Field and property names pair a member kind with one of four accessibility levels.
        /// </summary>
        public const string FieldPublic = nameof(FieldPublic);

        public const string FieldPrivate = nameof(FieldPrivate);

        public const string FieldProtected = nameof(FieldProtected);

        public const string FieldInternal = nameof(FieldInternal);

        public const string PropertyPublic = nameof(PropertyPublic);

        public const string PropertyPrivate = nameof(PropertyPrivate);

        public const string PropertyProtected = nameof(PropertyProtected);

        public const string PropertyInternal = nameof(PropertyInternal);

        public const string StaticMembers = nameof(StaticMembers);

        public const string Evaluating = nameof(Evaluating);
    }
}

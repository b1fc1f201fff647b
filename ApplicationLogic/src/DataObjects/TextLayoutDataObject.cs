using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes;
using ApplicationLogic.DataTypes.Validation;
using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Layout of text within a document file of xml, csv, txt?
    /// </summary>
    [Serializable()]
    public class TextLayoutDataObject : LayoutDataObject
    {
        public override string ImageKey { get { throw new NotImplementedException(); } }

        /// <summary>
        /// num hidden columns
        /// </summary>
        /// <returns></returns>
        public override int GetNumHidden()
        {
            return 0;
        }

        /// <summary>
        /// display string of setting as provided globally from the application
        /// </summary>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public override string GetValueDisplayString()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// data-object content validation
        /// </summary>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public override ValidationStatus IsValid()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// not implemented as this object is used as child of LayoutDataObject only
        /// </summary>
        /// <param name="resultID"></param>
        /// <param name="project"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public override BaseResult ToResult(string resultID, Project project, string functionName)
        {
            throw new NotImplementedException();
        }
    }
}

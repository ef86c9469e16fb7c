/*
 * Holds a display label paired with an underlying property name, where equality and hashing use
 * only the property name, and declares that pair as a known type of a serializable workflow
 * expression.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CorporateEmailFiling.Outlook;

namespace CorporateEmailFiling.OutlookRules.Workflow
{
    [DataContract]
    public class ExpressionProperty : IExpressionProperty
    {
        [DataMember(Order = 0, Name = "DisplayName")]
        public string DisplayName { get; set; }

        [DataMember(Order = 1, Name = "PropertyName")]
        public string PropertyName { get; set; }

        public ExpressionProperty()
        {

        }

        public ExpressionProperty(string Display, string Prop)
        {
            DisplayName = Display;
            PropertyName = Prop;
        }

        /// <summary>
        /// Two instances are equal when their PropertyName values match, even if their DisplayName
        /// values differ; null or any other type is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj is ExpressionProperty)
                {
                    ExpressionProperty e = (ExpressionProperty)obj;
                    if (this.PropertyName == e.PropertyName)
                        return true;
                    return false;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }

        }

        public override int GetHashCode()
        {
            // This hashes only PropertyName, to stay consistent with Equals; a null name yields
            // the bare constant.
            return 487910435 + EqualityComparer<string>.Default.GetHashCode(PropertyName);
        }
    }


    [DataContract]
    [KnownType(typeof(ExpressionProperty))]
    public class WorkflowExpression: WorkflowExpressionBase
    {
        public WorkflowExpression() : base() { }   

    }
}

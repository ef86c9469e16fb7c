// Stand-in for Windows Workflow Foundation's rules engine (System.Workflow.Activities.Rules in System.Workflow.Activities.dll).
// No registry serves it and Mono's assembly is empty. It keeps the real API's signatures for the members the project calls,
// and validates and runs by reflection the CodeDom node kinds that CorporateWorkflowRule.GetWorkflowRule builds.
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Workflow.Activities.Rules
{
    public abstract class RuleCondition
    {
    }

    public class RuleExpressionCondition : RuleCondition
    {
        public RuleExpressionCondition(CodeExpression expression)
        {
            Expression = expression;
        }

        public CodeExpression Expression { get; set; }
    }

    public abstract class RuleAction
    {
    }

    public class RuleStatementAction : RuleAction
    {
        public RuleStatementAction(CodeStatement codeDomStatement)
        {
            CodeDomStatement = codeDomStatement;
        }

        public CodeStatement CodeDomStatement { get; set; }
    }

    public class Rule
    {
        public Rule(string name, RuleCondition condition, IList<RuleAction> thenActions, IList<RuleAction> elseActions)
        {
            Name = name;
            Condition = condition;
            ThenActions = thenActions;
            ElseActions = elseActions;
        }

        public string Name { get; set; }

        public RuleCondition Condition { get; set; }

        public IList<RuleAction> ThenActions { get; }

        public IList<RuleAction> ElseActions { get; }
    }

    public class RuleValidation
    {
        /// <summary>The real second parameter is an ITypeProvider; the project passes null.</summary>
        public RuleValidation(Type thisType, object typeProvider)
        {
            // The type provider is dropped in this stub; a type named in an expression is looked
            // up by FindType among the loaded assemblies instead.
            ThisType = thisType;
        }

        public Type ThisType { get; }

        public IList<string> Errors { get; } = new List<string>();
    }

    public class RuleExecution
    {
        public RuleExecution(RuleValidation validation, object thisObject)
        {
            Validation = validation;
            ThisObject = thisObject;
        }

        public RuleValidation Validation { get; }

        public object ThisObject { get; }
    }

    public class RuleSet
    {
        public RuleSet()
        {
        }

        public RuleSet(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public ICollection<Rule> Rules { get; } = new List<Rule>();

        /// <summary>
        /// Adds an error for each property or method of the rules that does not resolve on the validation's type.
        /// </summary>
        public bool Validate(RuleValidation validation)
        {
            // Only the node kinds TypeOf handles are checked; any other kind throws
            // NotSupportedException in this stub, whereas the real validator reports an expression
            // it cannot handle as an entry in Errors.
            foreach (Rule rule in Rules)
            {
                TypeOf(((RuleExpressionCondition)rule.Condition).Expression, validation);
                foreach (CodeAssignStatement assign in rule.ThenActions.Concat(rule.ElseActions).Select(a => ((RuleStatementAction)a).CodeDomStatement))
                {
                    TypeOf(assign.Left, validation);
                    TypeOf(assign.Right, validation);
                }
            }

            return validation.Errors.Count == 0;
        }

        /// <summary>
        /// Evaluates each rule's condition on the execution's object and runs its then- or else-actions.
        /// </summary>
        public void Execute(RuleExecution ruleExecution)
        {
            object thisObject = ruleExecution.ThisObject;
            // In this stub each rule runs once, in list order; the real engine orders rules by
            // Priority and, with its default full chaining, runs a rule again when an action
            // writes a property that its condition reads.
            foreach (Rule rule in Rules)
            {
                bool holds = (bool)Evaluate(((RuleExpressionCondition)rule.Condition).Expression, thisObject);
                foreach (RuleStatementAction action in holds ? rule.ThenActions : rule.ElseActions)
                {
                    CodeAssignStatement assign = (CodeAssignStatement)action.CodeDomStatement;
                    CodePropertyReferenceExpression left = (CodePropertyReferenceExpression)assign.Left;
                    object target = Evaluate(left.TargetObject, thisObject);
                    target.GetType().GetProperty(left.PropertyName).SetValue(target, Evaluate(assign.Right, thisObject));
                }
            }
        }

        private static Type TypeOf(CodeExpression expression, RuleValidation validation)
        {
            switch (expression)
            {
                case CodeThisReferenceExpression _:
                    return validation.ThisType;
                case CodePrimitiveExpression primitive:
                    return primitive.Value?.GetType() ?? typeof(string);
                case CodeTypeReferenceExpression typeReference:
                    return FindType(typeReference.Type.BaseType);
                case CodeBinaryOperatorExpression binary when binary.Operator == CodeBinaryOperatorType.BooleanAnd:
                    TypeOf(binary.Left, validation);
                    TypeOf(binary.Right, validation);
                    return typeof(bool);
                case CodePropertyReferenceExpression property:
                    PropertyInfo propertyInfo = TypeOf(property.TargetObject, validation)?.GetProperty(property.PropertyName);
                    if (propertyInfo == null)
                        validation.Errors.Add("Property " + property.PropertyName + " does not exist.");
                    return propertyInfo?.PropertyType;
                case CodeMethodInvokeExpression invoke:
                    Type owner = TypeOf(invoke.Method.TargetObject, validation);
                    Type[] parameterTypes = invoke.Parameters.Cast<CodeExpression>().Select(p => TypeOf(p, validation)).ToArray();
                    MethodInfo method = owner == null || parameterTypes.Contains(null) ? null : owner.GetMethod(invoke.Method.MethodName, parameterTypes);
                    if (method == null)
                        validation.Errors.Add("Method " + invoke.Method.MethodName + " does not exist.");
                    return method?.ReturnType;
            }

            throw new NotSupportedException(expression.GetType().Name);
        }

        private static object Evaluate(CodeExpression expression, object thisObject)
        {
            switch (expression)
            {
                case CodeThisReferenceExpression _:
                    return thisObject;
                case CodePrimitiveExpression primitive:
                    return primitive.Value;
                case CodeBinaryOperatorExpression binary when binary.Operator == CodeBinaryOperatorType.BooleanAnd:
                    return (bool)Evaluate(binary.Left, thisObject) && (bool)Evaluate(binary.Right, thisObject);
                case CodePropertyReferenceExpression property:
                    object owner = Evaluate(property.TargetObject, thisObject);
                    return owner.GetType().GetProperty(property.PropertyName).GetValue(owner);
                case CodeMethodInvokeExpression invoke:
                    CodeTypeReferenceExpression staticType = invoke.Method.TargetObject as CodeTypeReferenceExpression;
                    object target = staticType == null ? Evaluate(invoke.Method.TargetObject, thisObject) : null;
                    object[] parameters = invoke.Parameters.Cast<CodeExpression>().Select(p => Evaluate(p, thisObject)).ToArray();
                    Type type = staticType == null ? target.GetType() : FindType(staticType.Type.BaseType);
                    return type.GetMethod(invoke.Method.MethodName, parameters.Select(p => p.GetType()).ToArray()).Invoke(target, parameters);
            }

            throw new NotSupportedException(expression.GetType().Name);
        }

        private static Type FindType(string fullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }
    }
}

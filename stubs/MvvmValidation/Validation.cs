// Stand-in for MvvmValidation (not served): working replacement. A ValidationHelper keeps rules per target (a name, any
// object, or a property expression, which counts as its property's name); Validate / ValidateAll evaluate the rules and keep
// their outcome, GetResult reads the kept outcome without evaluating again (a rule not yet evaluated counts as valid).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace MvvmValidation
{
    public class RuleResult
    {
        readonly List<string> errors = new List<string>();

        public bool IsValid => errors.Count == 0;

        public IEnumerable<string> Errors => errors;

        public void AddError(string error) => errors.Add(error);

        public static RuleResult Valid() => new RuleResult();

        public static RuleResult Invalid(string error)
        {
            var result = new RuleResult();
            result.AddError(error);
            return result;
        }

        public static RuleResult Assert(bool condition, string errorMessage) => condition ? Valid() : Invalid(errorMessage);
    }

    public interface IValidationRule
    {
        object Target { get; }
        RuleResult Evaluate();
    }

    public class ValidationError
    {
        public ValidationError(string errorText, object target)
        {
            ErrorText = errorText;
            Target = target;
        }

        public string ErrorText { get; }

        public object Target { get; }

        public override string ToString() => ErrorText;
    }

    public class ValidationErrorCollection : Collection<ValidationError>
    {
        public override string ToString() => string.Join(Environment.NewLine, this.Select(e => e.ErrorText));
    }

    public class ValidationResult
    {
        public ValidationErrorCollection ErrorList { get; } = new ValidationErrorCollection();

        public bool IsValid => ErrorList.Count == 0;

        public void AddError(object target, string error) => ErrorList.Add(new ValidationError(error, target));

        public override string ToString() => ErrorList.ToString();
    }

    public class ValidationHelper
    {
        class Rule : IValidationRule
        {
            readonly Func<RuleResult> validateDelegate;

            public Rule(object target, Func<RuleResult> validateDelegate)
            {
                Target = target;
                this.validateDelegate = validateDelegate;
            }

            public object Target { get; }

            public RuleResult Evaluate() => validateDelegate() ?? RuleResult.Valid();
        }

        readonly List<Rule> rules = new List<Rule>();
        readonly Dictionary<Rule, RuleResult> outcomes = new Dictionary<Rule, RuleResult>();
        readonly object sync = new object();

        public IValidationRule AddRule(string targetName, Func<RuleResult> validateDelegate) => AddRule((object)targetName, validateDelegate);

        public IValidationRule AddRule(object target, Func<RuleResult> validateDelegate)
        {
            if (validateDelegate == null) throw new ArgumentNullException(nameof(validateDelegate));
            var rule = new Rule(TargetOf(target), validateDelegate);
            lock (sync) rules.Add(rule);
            return rule;
        }

        public ValidationResult Validate(string targetName) => Validate((object)targetName);

        public ValidationResult Validate(object target)
        {
            var key = TargetOf(target);
            return Evaluate(r => Equals(r.Target, key));
        }

        public ValidationResult ValidateAll() => Evaluate(r => true);

        public ValidationResult GetResult(string targetName) => GetResult((object)targetName);

        public ValidationResult GetResult(Expression<Func<object>> propertyExpression) => GetResult((object)propertyExpression);

        public ValidationResult GetResult(object target)
        {
            var key = TargetOf(target);
            lock (sync) return Collect(rules.Where(r => Equals(r.Target, key)).ToList());
        }

        public ValidationResult GetResult()
        {
            lock (sync) return Collect(rules.ToList());
        }

        ValidationResult Evaluate(Func<Rule, bool> which)
        {
            List<Rule> chosen;
            lock (sync) chosen = rules.Where(which).ToList();
            // The rule delegates run outside the lock: they read the view model and may call back into this helper.
            var evaluated = chosen.Select(r => new KeyValuePair<Rule, RuleResult>(r, r.Evaluate())).ToList();
            lock (sync)
            {
                foreach (var pair in evaluated) outcomes[pair.Key] = pair.Value;
                return Collect(chosen);
            }
        }

        ValidationResult Collect(IEnumerable<Rule> chosen)
        {
            var result = new ValidationResult();
            foreach (var rule in chosen)
                if (outcomes.TryGetValue(rule, out var outcome))
                    foreach (var error in outcome.Errors)
                        result.AddError(rule.Target, error);
            return result;
        }

        /// <summary>A property expression such as () => Name stands for the name "Name"; any other target stands for itself.</summary>
        static object TargetOf(object target)
        {
            if (target is LambdaExpression lambda)
            {
                var body = lambda.Body;
                while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                    body = unary.Operand;
                if (body is MemberExpression member) return member.Member.Name;
                throw new ArgumentException("The expression must name a property, e.g. () => Name.", nameof(target));
            }
            return target;
        }
    }
}

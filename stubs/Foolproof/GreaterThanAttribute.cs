// Replaces Foolproof (not served by the registries): a property must be strictly greater than another property
// of the same object; checked by MVC model validation and by EF validation on SaveChanges.
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Foolproof
{
    [AttributeUsage(AttributeTargets.Property)]
    public class GreaterThanAttribute : ValidationAttribute
    {
        public GreaterThanAttribute(string dependentProperty) : base("{0} must be greater than {1}.")
        {
            DependentProperty = dependentProperty;
        }

        public string DependentProperty { get; }

        public override bool RequiresValidationContext => true;

        public override string FormatErrorMessage(string name) =>
            string.Format(CultureInfo.CurrentCulture, ErrorMessageString, name, DependentProperty);

        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            var other = context.ObjectType.GetProperty(DependentProperty)?.GetValue(context.ObjectInstance);
            if (value == null || other == null || ((IComparable)value).CompareTo(other) > 0)
                return ValidationResult.Success;
            return new ValidationResult(FormatErrorMessage(context.DisplayName),
                context.MemberName == null ? null : new[] { context.MemberName });
        }
    }
}

// Replaces Foolproof (not served by the registries): a property must be strictly greater than another property
// of the same object; checked by MVC model validation and by EF validation on SaveChanges.
using System;
using System.ComponentModel.DataAnnotations;

namespace Foolproof
{
    [AttributeUsage(AttributeTargets.Property)]
    public class GreaterThanAttribute : ValidationAttribute
    {
        public GreaterThanAttribute(string dependentProperty)
        {
            DependentProperty = dependentProperty;
        }

        public string DependentProperty { get; }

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

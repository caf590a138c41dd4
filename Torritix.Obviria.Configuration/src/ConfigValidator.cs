/*
 * Pairs a validation delegate with a rule for judging its result: Validate runs the delegate, and
 * IsSuccess compares what it returned either by exact runtime type or by value equality with a
 * stored comparand.
 */
using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Defines common validation routine for <see cref="ConfigValue{T}"/> object.
    /// <seealso cref="ConfigValue{T}"/>
    /// </summary>
    public sealed class ConfigValidator<TValue>
    {
        #region ValidationName implementation

        public ConfigValidator(Type successType, Func<TValue, object?> validate)
        {
            if (successType is null)
            {
                throw new ArgumentNullException(nameof(successType));
            }

            if (validate is null)
            {
                throw new ArgumentNullException(nameof(validate));
            }

            _Comparand = successType;
            _Compare = Compare.Type;
            _Validate = validate;
        }

        public ConfigValidator(object? successValue, Func<TValue, object?> validate)
        {
            if (validate is null)
            {
                throw new ArgumentNullException(nameof(validate));
            }

            _Comparand = successValue;
            _Compare = Compare.Value;
            _Validate = validate;
        }

        /// <summary>
        /// The cast selects the value-compare constructor; a bare null would bind to the Type
        /// overload and throw. With a null comparand and a delegate that returns null, every value
        /// passes.
        /// </summary>
        public ConfigValidator() : this((object?)null, _ => null)
        {
        }

        /// <summary>
        /// Wraps a lambda validator whose null result is success; a null lambda lets every value pass.
        /// </summary>
        public ConfigValidator(Func<TValue, object?> validate) : this((object?)null, validate ?? (_ => null))
        {
        }

        public object? Validate(TValue value)
        {
            return _Validate(value);
        }

        public bool IsSuccess(object value)
        {
            switch (_Compare)
            {
                case Compare.Type:
                    // The type must match exactly, so subclasses fail; a null result is treated as
                    // typeof(object), so with successType typeof(bool) a null result fails and a
                    // returned true passes.
                    return (value?.GetType() ?? typeof(object)).Equals(_Comparand);
                case Compare.Value:
                    // Value mode uses object.Equals, so a null result equals a null comparand.
                    return object.Equals(value, _Comparand);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        private readonly object? _Comparand;
        private readonly Compare _Compare;
        private readonly Func<TValue, object?> _Validate;

        private enum Compare
        {
            Type,
            Value
        }
    }
}

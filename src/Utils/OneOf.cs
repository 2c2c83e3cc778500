/*
 * Holds either a success or a failure value, built through the implicit conversions and told apart
 * by IsSuccess. Asking for the side that is not held throws InvalidOperationException.
 */
using System;

namespace SqlServerDriver.Backend.Utils
{
    public readonly struct OneOf<TSuccess, TFailure>
    {
        private readonly TSuccess? _mySuccess;
        private readonly TFailure? _myFailure;

        /// <summary>
        /// A default instance has IsSuccess false, so GetFailure returns a default failure value.
        /// </summary>
        public bool IsSuccess { get; }

        private OneOf(TSuccess success)
        {
            _myFailure = default;
            IsSuccess = true;
            _mySuccess = success;
        }

        private OneOf(TFailure failure)
        {
            _mySuccess = default;
            IsSuccess = false;
            _myFailure = failure;
        }
        
        public TSuccess GetValue()
        {
            if (!IsSuccess)
            {
                ThrowWrongResultType();
            }

            // The null-forgiving operator is reached only when IsSuccess is true, since
            // ThrowWrongResultType never returns.
            return _mySuccess!;
        }

        public TFailure GetFailure()
        {
            if (IsSuccess)
            {
                ThrowWrongResultType();
            }

            return _myFailure!;
        }

        private static void ThrowWrongResultType()
        {
            throw new InvalidOperationException("Attempt was made to acquire wrong result type");
        }

        public static implicit operator OneOf<TSuccess, TFailure>(TSuccess t) => new(t);
        public static implicit operator OneOf<TSuccess, TFailure>(TFailure t) => new(t);
    }
}

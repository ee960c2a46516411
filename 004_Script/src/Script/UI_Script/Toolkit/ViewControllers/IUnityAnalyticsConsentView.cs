/*
 * Declares a consent view that takes InitializationData in, raises Submitted with a Result holding
 * opt-in and delete-data flags, and is built through a Zenject placeholder factory. Both nested
 * structs compare by value, so two instances with the same flags are equal and hash alike.
 */
using System;
using Zenject;

namespace Script.UI_Script.Toolkit.ViewControllers
{
    public interface IUnityAnalyticsConsentView : IView
    {
        InitializationData Data { get; set; }
        /// <summary>
        /// Handlers receive Result by value, so changing it inside a handler leaves other
        /// subscribers' copies untouched.
        /// </summary>
        event Action<Result> Submitted;

        public struct InitializationData : IEquatable<InitializationData>
        {
            public bool IsOptedIn { get; set; }
            public bool HasPreviouslyConfirmed { get; set; }
            public bool HasPreviouslyTrackedData { get; set; }

            /// <summary>
            /// Equal only when all three flags match; two values differing only in
            /// HasPreviouslyTrackedData compare unequal.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return IsOptedIn == other.IsOptedIn && HasPreviouslyConfirmed == other.HasPreviouslyConfirmed && HasPreviouslyTrackedData == other.HasPreviouslyTrackedData;
            }

            public override bool Equals(object obj)
            {
                // Returns false for null or any other type, including a boxed Result.
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Hashes exactly the flags Equals compares, so equal values always share a hash.
                return HashCode.Combine(IsOptedIn, HasPreviouslyConfirmed, HasPreviouslyTrackedData);
            }
        }

        public struct Result : IEquatable<Result>
        {
            public bool IsOptedIn { get; set; }
            public bool DeleteData { get; set; }
        
            public bool Equals(Result other)
            {
                return IsOptedIn == other.IsOptedIn && DeleteData == other.DeleteData;
            }

            public override bool Equals(object obj)
            {
                return obj is Result other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(IsOptedIn, DeleteData);
            }
        }
        
        /// <summary>
        /// Empty subclass of PlaceholderFactory, which supplies Create for producing view
        /// instances.
        /// </summary>
        public class Factory : PlaceholderFactory<IUnityAnalyticsConsentView>
        {
        }
    }
}

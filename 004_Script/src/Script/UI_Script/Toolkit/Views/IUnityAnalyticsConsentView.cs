/*
 * Declares the analytics consent view. It shows InitializationData describing the current opt-in
 * state and history, and reports the user's choice through Submitted as a Result. Its Factory
 * takes no arguments, so the state reaches the view by setting Data after creation.
 */
using System;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IUnityAnalyticsConsentView : IView
    {
        InitializationData Data { get; set; }
        
        event Action<Result> Submitted;
        
        public struct InitializationData : IEquatable<InitializationData>
        {
            public bool IsOptedIn { get; set; }
            public bool HasPreviouslyConfirmed { get; set; }
            public bool HasPreviouslyTrackedData { get; set; }

            public bool Equals(InitializationData other)
            {
                // Equality and hashing cover all three flags, giving eight distinct values.
                return IsOptedIn == other.IsOptedIn && HasPreviouslyConfirmed == other.HasPreviouslyConfirmed &&
                       HasPreviouslyTrackedData == other.HasPreviouslyTrackedData;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData data && Equals(data);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(IsOptedIn, HasPreviouslyConfirmed, HasPreviouslyTrackedData);
            }
        }

        public struct Result : IEquatable<Result>
        {
            public bool IsOptedIn { get; set; }
        
            /// <summary>
            /// Independent of IsOptedIn, so a Result can opt out either with or without DeleteData
            /// set.
            /// </summary>
            public bool DeleteData { get; set; }

            public bool Equals(Result other)
            {
                // Both flags must match, and GetHashCode combines the same two.
                return IsOptedIn == other.IsOptedIn && DeleteData == other.DeleteData;
            }

            public override bool Equals(object obj)
            {
                return obj is Result result && Equals(result);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(IsOptedIn, DeleteData);
            }
        }

        public class Factory : PlaceholderFactory<IUnityAnalyticsConsentView>
        {
        }
    }
}

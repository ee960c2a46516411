/*
 * Declares a simple message dialog that its Factory builds from a title and content, and that
 * reports its outcome through Submitted with a bool.
 */
using System;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IOkayDialog : IView
    {
        event Action<bool> Submitted;
        
        public struct InitializationData
        {
            public string Title { get; set; }
            public string Content { get; set; }
            
            #region IEquatable

            public bool Equals(InitializationData other)
            {
                // Ordinal string comparison, where two null titles or contents match each other.
                return Title == other.Title && Content == other.Content;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData data && Equals(data);
            }

            /// <summary>
            /// Hashes the same two fields that Equals compares, and HashCode.Combine accepts null
            /// strings.
            /// </summary>
            public override int GetHashCode()
            {
                return HashCode.Combine(Title, Content);
            }
            
            #endregion
        }
        
        public class Factory : PlaceholderFactory<InitializationData, IOkayDialog>
        {
            
        }
    }
}

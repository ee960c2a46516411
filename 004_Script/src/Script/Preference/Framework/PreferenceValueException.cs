/*
 * Exception a ValueChanging listener throws to cancel a preference change.
 */
using System;

namespace Script.Preference.Framework
{
    public class PreferenceValueException : Exception
    {
        
    }
}

/*
 * Pooled event whose Value holds the KeyCode of a key press.
 */
using UnityEngine;

namespace Script.Supports.Events
{
    public class NGUIKeyDownEvent : CustomEvent<NGUIKeyDownEvent, KeyCode>
    {

    }
}

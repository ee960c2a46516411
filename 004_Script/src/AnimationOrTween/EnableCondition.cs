namespace AnimationOrTween { [DoNotObfuscateNGUI] public enum EnableCondition { DoNothing = 0, EnableThenPlay, IgnoreDisabledState } }

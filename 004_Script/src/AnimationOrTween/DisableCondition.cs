namespace AnimationOrTween { [DoNotObfuscateNGUI] public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable, DisableAfterForward } }

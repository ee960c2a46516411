namespace AnimationOrTween { [DoNotObfuscateNGUI] public enum Direction { Reverse = -1, Toggle, Forward } }

// Replacement of the HOTween tweening library.

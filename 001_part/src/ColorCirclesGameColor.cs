public enum ColorCirclesGameColor {
	white,
}

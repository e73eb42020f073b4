public enum AngelsGameColor {
	Neutral,
}

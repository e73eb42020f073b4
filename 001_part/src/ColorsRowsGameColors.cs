public enum ColorsRowsGameColors {
}

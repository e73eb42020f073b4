public enum ColorsRowsGameTypes {
}

namespace Devart.Common {
    public enum BuildType {
        Release,
        Beta,
        ReleaseCandidate,
        Alpha
    }
}

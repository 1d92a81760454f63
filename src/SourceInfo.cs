namespace StabilityView;

/// Where a piece gets its support from.
internal sealed class SourceInfo
{
    public SourceKind Kind;
    /// <summary>
    /// Either may be unset; the overlay draws a line only to a piece that is set.
    /// </summary>
    public WearNTear? A;
    public WearNTear? B;
    public float Value;
    /// <summary>
    /// The overlay re-analyses a piece once this is a second old.
    /// </summary>
    public float AnalyzedAt;
}

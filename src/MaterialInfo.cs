namespace StabilityView;

/// <summary>
/// A material's support range; the losses are fractions of Max lost over one step sideways or up.
/// </summary>
internal struct MaterialInfo
{
    public float Max;
    public float Min;
    public float HorizontalLoss;
    public float VerticalLoss;
}

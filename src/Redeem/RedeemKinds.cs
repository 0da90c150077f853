namespace Redeem
{
    /// <summary>
    /// The side of the redeem window a code is shown on.
    /// </summary>
    public enum VisualPosition { None, Left, Right }

    /// <summary>
    /// Where a redeem code was published.
    /// </summary>
    public enum OriginType { None, Facebook, Twitter }
}

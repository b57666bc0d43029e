namespace DataTypes.UI
{
    public enum HorizontalAlignment
    {
        LEFT,
        CENTER,
        RIGHT
    }
}

// Stand-in for MaterialDesignThemes.Wpf's Elevation: shadow depths, each member's value its depth in dp.
namespace MaterialDesignThemes.Wpf
{
    public enum Elevation
    {
        Dp0 = 0,
        Dp1 = 1,
        Dp2 = 2,
        Dp3 = 3,
        Dp4 = 4,
        Dp6 = 6,
        Dp8 = 8,
        Dp12 = 12,
        Dp16 = 16,
        Dp24 = 24
    }
}

/*
 * Defines RespectMultiView, a boolean key that data contexts can carry during navigation.
 */
using MugenMvvmToolkit.Models;

namespace QuaveRix.Services;

public static class NavigationConstants
{
    public static readonly DataConstant<bool> RespectMultiView = DataConstant.Create<bool>(() => RespectMultiView);
}

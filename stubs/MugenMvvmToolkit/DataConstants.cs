// Stand-in for the MugenMvvmToolkit package: the toolkit's data context keys.
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;

namespace MugenMvvmToolkit.DataConstants
{
    public static class NavigationConstants
    {
        public static readonly DataConstant<IViewModel> ViewModel = DataConstant.Create(() => ViewModel, true);
        public static readonly DataConstant<bool> IsDialog = DataConstant.Create(() => IsDialog);
    }

    public static class ViewModelConstants
    {
        /// <summary>
        /// The view that shows the view model, stored by IViewManager.InitializeViewAsync.
        /// </summary>
        public static readonly DataConstant<object> View = DataConstant.Create(() => View);
        public static readonly DataConstant<IViewModel> ParentViewModel = DataConstant.Create(() => ParentViewModel);
        public static readonly DataConstant<Action> CloseHandler = DataConstant.Create(() => CloseHandler);
    }
}

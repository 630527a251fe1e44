/*
 * Empty view model for the store screen that adds nothing to ViewModelBase.
 */
using MugenMvvmToolkit.ViewModels;

namespace QuaveRix.Views.Store;

public class StoreViewModel : ViewModelBase
{
}

namespace QuaveRix.Views.Store;

/// <summary>
///     Логика взаимодействия для StoreView.xaml
/// </summary>
public partial class StoreView
{
    #region Constructors

    /// <inheritdoc />
    public StoreView()
    {
        // Loads the StoreView.xaml layout; named elements stay null until this runs.
        InitializeComponent();
    }

    #endregion
}

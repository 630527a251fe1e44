namespace QuaveRix.Views.ResetPassword;

/// <summary>
///     Логика взаимодействия для RequestMailView.xaml
/// </summary>
public partial class RequestMailView
{
    #region Constructors

    /// <inheritdoc />
    public RequestMailView()
    {
        // Loads the RequestMailView.xaml layout; named elements stay null until this runs.
        InitializeComponent();
    }

    #endregion
}

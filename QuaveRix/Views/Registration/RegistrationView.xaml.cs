namespace QuaveRix.Views.Registration;

/// <summary>
///     Логика взаимодействия для RegistrationView.xaml
/// </summary>
public partial class RegistrationView
{
    #region Constructors

    /// <inheritdoc />
    public RegistrationView()
    {
        // Loads the RegistrationView.xaml layout; named elements stay null before this call.
        InitializeComponent();
    }

    #endregion
}

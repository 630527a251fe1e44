namespace QuaveRix.Views.ResetPassword;

/// <summary>
///     Логика взаимодействия для SetNewPasswordView.xaml
/// </summary>
public partial class SetNewPasswordView
{
    #region Constructors

    /// <inheritdoc />
    public SetNewPasswordView()
    {
        // Loads the SetNewPasswordView.xaml layout; named elements stay null before this call.
        InitializeComponent();
    }

    #endregion
}

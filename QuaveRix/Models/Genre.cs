/*
 * Lists the three game genres the models can refer to.
 */
namespace QuaveRix.Models
{
    public enum Genre
    {
        FirstPersonShooter, Strategy, Casual
    }
}

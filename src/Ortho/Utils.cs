/*
 * Declares an empty Utils class with only a parameterless constructor.
 */
namespace Ortho
{
    class Utils
    {
        #region Constructeur - Destructeur

        public Utils()
        {
        }

        #endregion
    }
}

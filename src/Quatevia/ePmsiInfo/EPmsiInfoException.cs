using System;

namespace Quatevia.ePmsiInfo
{
    /// <summary>
    /// Erreur de recherche d'une archive PMSI, avec son code
    /// </summary>
    public class EPmsiInfoException : Exception
    {
        /// <summary>
        /// Codes des erreurs de recherche d'une archive
        /// </summary>
        public enum CodErreur { RepBackupVide, ArchiveInexistante, FichierArchiveInexistant, KitSoftExotiqueSpecifiqueColl }

        /// <summary>
        /// Code de l'erreur
        /// </summary>
        public CodErreur CodeErreur { get; private set; }

        public EPmsiInfoException(string message, CodErreur codeErreur)
            : base(message)
        {
            CodeErreur = codeErreur;
        }
    }
}

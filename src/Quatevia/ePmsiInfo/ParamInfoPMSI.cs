namespace Quatevia.ePmsiInfo
{
    /// <summary>
    /// Valeurs des paramètres d'une demande à e-PMSI
    /// </summary>
    public class EnumParamEpmsi
    {
        /// <summary>
        /// Champ du PMSI
        /// </summary>
        public enum ChampPMSI { ssr_smr_had_psy }

        /// <summary>
        /// Statut de l'établissement : ars (dgf) ou dgs (oqn)
        /// </summary>
        public enum StatutEtab { ars, dgs }
    }

    /// <summary>
    /// Paramètres de la demande des informations PMSI à e-PMSI
    /// </summary>
    public class ParamInfoPMSI
    {
        public string Finess { get; set; }
        public int Annee { get; set; }
        public int Periode { get; set; }
        public EnumParamEpmsi.ChampPMSI ChampDuPMSI { get; set; }
        public EnumParamEpmsi.StatutEtab StatutEtablissement { get; set; }
    }
}

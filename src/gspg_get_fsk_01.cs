/*
 * Wraps a call to the database procedure SPG_GET_FSK_01 owned by VAS. Callers load inputs through
 * a SetInParams overload or the properties, then call Execute. Execute defines seven input and six
 * output parameters, runs the procedure and checks its result. a_log_por_cislo and a_com_mode fill
 * in defaults when read while null, so leaving them unset sends the session's LogPorCislo and mode
 * 0.
 */
namespace Telvovio.Psr.Server
{
    using Telvovio.General;
    using Telvovio.General.ApplicationServer;
    using Telvovio.General.GeneratedBy;
    using Telvovio.Support.Database;
    using System.Security;

    [SecurityCritical]
    public class gspg_get_fsk_01 : GSpgLogicGinBase, GSPGenerator470
    {
        private GInt32 m_oa_log_por_cislo;
        private GInt16 m_oa_com_mode;
        private GString m_oa_ixs_fsk;
        private GString m_oa_nazev_fsk;
        private GString m_oa_eform_id;
        private GString m_oa_eformversion;
        private GInt16 m_oa_typ_zarazeni;
        private GString m_ov_ixs_fsk;

        public gspg_get_fsk_01(GDatabase db)
            : base(db)
        {
            // Each parameter object records its column name and, for strings, a maximum length,
            // for example 12 for a_ixs_fsk and 254 for a_nazev_fsk.
            m_oa_log_por_cislo = new GInt32() { SourceColumn = "a_log_por_cislo" };
            m_oa_com_mode = new GInt16() { SourceColumn = "a_com_mode" };
            m_oa_ixs_fsk = new GString(12) { SourceColumn = "a_ixs_fsk" };
            m_oa_nazev_fsk = new GString(254) { SourceColumn = "a_nazev_fsk" };
            m_oa_eform_id = new GString(254) { SourceColumn = "a_eform_id" };
            m_oa_eformversion = new GString(100) { SourceColumn = "a_eformversion" };
            m_oa_typ_zarazeni = new GInt16() { SourceColumn = "a_typ_zarazeni" };
            m_ov_ixs_fsk = new GString(12) { SourceColumn = "v_ixs_fsk" };

            csOwnerName = "VAS";
            csPackageName = "";
            csProcedureName = "SPG_GET_FSK_01";

        }
        public gspg_get_fsk_01() : this(null) { }

        /// <summary>
        /// Reading this while null copies SessionInfo.LogPorCislo into the field, so the getter
        /// itself changes state; once the field is set, later session changes are not picked up.
        /// </summary>
        public GInt32 a_log_por_cislo { get { if (m_oa_log_por_cislo.IsNull) { m_oa_log_por_cislo.DbValue = SessionInfo.LogPorCislo.DbValue; } return m_oa_log_por_cislo; } set { m_oa_log_por_cislo = value; } }
        /// <summary>
        /// Reading this while null stores 0, which is the mode Execute sends when the caller never
        /// set one.
        /// </summary>
        public GInt16 a_com_mode { get { if (m_oa_com_mode.IsNull) { m_oa_com_mode.DbValue = 0; } return m_oa_com_mode; } set { m_oa_com_mode = value; } }
        public GString a_ixs_fsk { get { return m_oa_ixs_fsk; } set { m_oa_ixs_fsk = value; } }
        public GString a_nazev_fsk { get { return m_oa_nazev_fsk; } set { m_oa_nazev_fsk = value; } }
        public GString a_eform_id { get { return m_oa_eform_id; } set { m_oa_eform_id = value; } }
        public GString a_eformversion { get { return m_oa_eformversion; } set { m_oa_eformversion = value; } }
        public GInt16 a_typ_zarazeni { get { return m_oa_typ_zarazeni; } set { m_oa_typ_zarazeni = value; } }

        /// <summary>
        /// These five map onto the base class's GinErrCode, GinSqlErr, GinIsamErr, GinTxtErr and
        /// GinLokErr, so assigning them replaces the base values.
        /// </summary>
        public GInt32 v_err_code { get { return GinErrCode; } set { GinErrCode = value; } }
        public GInt32 v_sql_err { get { return GinSqlErr; } set { GinSqlErr = value; } }
        public GInt32 v_isam_err { get { return GinIsamErr; } set { GinIsamErr = value; } }
        public GString v_err_txt { get { return GinTxtErr; } set { GinTxtErr = value; } }
        public GString o_lok_err { get { return GinLokErr; } set { GinLokErr = value; } }

        public GString v_ixs_fsk { get { return m_ov_ixs_fsk; } set { m_ov_ixs_fsk = value; } }

        /// <summary>
        /// Sets the five business inputs and leaves a_log_por_cislo and a_com_mode as they are, so
        /// their getter defaults still apply at Execute. All null checks run before any assignment,
        /// so a failing call changes no field.
        /// </summary>
        public void SetInParams(GString a_ixs_fsk, GString a_nazev_fsk, GString a_eform_id, GString a_eformversion, GInt16 a_typ_zarazeni)
        {
            if (a_ixs_fsk == null) throw new GArgumentNullException("a_ixs_fsk");
            if (a_nazev_fsk == null) throw new GArgumentNullException("a_nazev_fsk");
            if (a_eform_id == null) throw new GArgumentNullException("a_eform_id");
            if (a_eformversion == null) throw new GArgumentNullException("a_eformversion");
            if (a_typ_zarazeni == null) throw new GArgumentNullException("a_typ_zarazeni");
            // Values are copied into the existing objects through DbValue, which keeps their
            // SourceColumn and length; the property setters instead replace the object.
            m_oa_ixs_fsk.DbValue = a_ixs_fsk.DbValue;
            m_oa_nazev_fsk.DbValue = a_nazev_fsk.DbValue;
            m_oa_eform_id.DbValue = a_eform_id.DbValue;
            m_oa_eformversion.DbValue = a_eformversion.DbValue;
            m_oa_typ_zarazeni.DbValue = a_typ_zarazeni.DbValue;
        }
        /// <summary>
        /// Same as the five-argument overload, but also overwrites a_log_por_cislo and a_com_mode
        /// with the caller's values instead of relying on the getter defaults.
        /// </summary>
        public void SetInParams(GInt32 a_log_por_cislo, GInt16 a_com_mode, GString a_ixs_fsk, GString a_nazev_fsk, GString a_eform_id, GString a_eformversion, GInt16 a_typ_zarazeni)
        {
            if (a_log_por_cislo == null) throw new GArgumentNullException("a_log_por_cislo");
            if (a_com_mode == null) throw new GArgumentNullException("a_com_mode");
            if (a_ixs_fsk == null) throw new GArgumentNullException("a_ixs_fsk");
            if (a_nazev_fsk == null) throw new GArgumentNullException("a_nazev_fsk");
            if (a_eform_id == null) throw new GArgumentNullException("a_eform_id");
            if (a_eformversion == null) throw new GArgumentNullException("a_eformversion");
            if (a_typ_zarazeni == null) throw new GArgumentNullException("a_typ_zarazeni");
            m_oa_log_por_cislo.DbValue = a_log_por_cislo.DbValue;
            m_oa_com_mode.DbValue = a_com_mode.DbValue;
            m_oa_ixs_fsk.DbValue = a_ixs_fsk.DbValue;
            m_oa_nazev_fsk.DbValue = a_nazev_fsk.DbValue;
            m_oa_eform_id.DbValue = a_eform_id.DbValue;
            m_oa_eformversion.DbValue = a_eformversion.DbValue;
            m_oa_typ_zarazeni.DbValue = a_typ_zarazeni.DbValue;
        }
        /// <summary>
        /// Parameters are read through the properties, not the fields, so the a_log_por_cislo and
        /// a_com_mode defaults are applied here. CheckSpResult follows SpExecute, so the call's
        /// outcome is checked before Execute returns.
        /// </summary>
        public void Execute()
        {
            SpPrepare(OwnerName, PackageName, ProcedureName);
            SpDefineInParams(new IGDbType[] {
                a_log_por_cislo, a_com_mode, a_ixs_fsk, a_nazev_fsk, a_eform_id, a_eformversion, a_typ_zarazeni
                 });
            SpDefineOutParams(new IGDbType[] {
                v_err_code, v_sql_err, v_isam_err, v_err_txt, o_lok_err, v_ixs_fsk
                 });
            SpExecute();
            CheckSpResult();
        }
        /// <summary>
        /// Delegates straight to Execute.
        /// </summary>
        [System.Obsolete]
        public void ExecuteGin(bool AutoLog, bool AutoEndTrans, int LogPorCislo)
        {
            Execute();
        }
    }
}

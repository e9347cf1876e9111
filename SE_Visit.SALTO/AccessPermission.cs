namespace SE_Visit.SALTO
{
    /// <summary>
    /// Billing Class Berechtigungselement.
    /// </summary>
    public class AccessPermission
    {
        /// <summary>
        /// Type is compared case-sensitively with "Zone", "MasterZone", "Locker" and "Group". Any
        /// other value, including null, is skipped when rights are written.
        /// </summary>
        private string m_Type;
        /// <summary>
        /// ExtId is matched by exact string equality against the code field of an existing right
        /// node before a new node is appended.
        /// </summary>
        private string m_ExtId;

        /// <summary>
        /// Gets or sets role codes (Zone, Group, Door, Locker).
        /// </summary>
        /// <value>The type.</value>
        [System.ComponentModel.Description("Zone, Group, Door, Locker")]
        public string Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>
        /// Gets or sets the ext id.
        /// </summary>
        /// <value>The ext id.</value>
        public string ExtId
        {
            get { return m_ExtId; }
            set { m_ExtId = value; }
        }
    }
}

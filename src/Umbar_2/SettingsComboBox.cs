namespace Umbar_2
{
    /// <summary>
    ///     Возможные типы доступа к Портал НСД
    /// </summary>
    public enum TypeAccess
    {
        #region Enums

        /// <summary>
        /// User is 0 and therefore the default value; the numbers follow declaration order, so
        /// inserting a member shifts them.
        /// </summary>
        User,

        Special,

        #endregion
    }

    /// <summary>
    ///     Возможные Host НСД
    /// </summary>
    public enum HostNSD
    {
        #region Enums

        Option1,

        Option2,

        Option3,

        #endregion
    }
}

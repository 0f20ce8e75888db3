/*
 * Declares shared enumerations: service-call actions, sex, error severity levels and responsible
 * teams, several with explicit numeric values.
 */
namespace Umbar_2.classes
{
    /// <summary>
    ///     Возможные действия ServiceCall
    /// </summary>
    public enum ActionServiceCall
    {
        #region Enums

        /// <summary>
        /// Explicit values pin each action to a fixed integer, so casting to or from int does not
        /// depend on member order.
        /// </summary>
        addcomment = 0,

        backtowork = 1,

        close = 2,

        SolvedOn2Line = 3,

        AcceptToWork = 4,

        #endregion
    }

    /// <summary>
    /// Undefinded is 0, so it is the value of any Sex field left unset.
    /// </summary>
    public enum Sex : int
    {
        Undefinded = 0,
        Male = 1,
        Female = 2
    }

    #region Enums

    /// <summary>
    ///     Виды ошибок
    /// </summary>
    public enum TypeErrors
    {
        Info,

        Notify,

        Error,

        Critical
    }

    /// <summary>
    ///     Ответственные команды
    /// </summary>
    public enum responsibleTeams : long
    {
        /// <summary>
        /// Each team carries a fixed number, read by casting the member to long.
        /// </summary>
        МРФ_ЦОКР28_Группа_сопровождения_ППО = 121449638,

        МРФ_ЦОКР28_Группа_информационной_безопасности = 121449633,

        МРФ_ЦОКР28_Группа_техподдержки_пользователей = 121449639,
    }

    #endregion
}

namespace Umbar_3
{
    /// <summary>
    /// Pages of MainWindow; the names are the CommandParameter strings of its buttons.
    /// </summary>
    public enum TypePages
    {
        Settings,
        MyRequest,
        CreateRequest,
        Organizations,
        Employees,
        About,
        MyNotes
    }

    /// <summary>
    /// The network circle the program works in: it chooses the service-desk address and the
    /// source of updates.
    /// </summary>
    public enum CircleType
    {
        Opened,
        Closed
    }

    /// <summary>
    /// Where a new request goes; NSD.CreateRequest maps each value to its service, catalogue and
    /// route.
    /// </summary>
    public enum AreaTypeRequest
    {
        OneC_BGU,
        OneC_ZKGU,
        Other,
        MRF28_PPO_BGU,
        MRF28_PPO_ZKGU,
        MRF28_Other,
        MRF28_TSU,
        MRF28_IS
    }
}

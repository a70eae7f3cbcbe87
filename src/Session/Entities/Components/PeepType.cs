namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Lists visitor categories. NotYetComputed is 0, so a default value means the category is
    /// still unset.
    /// </summary>
    public enum PeepType
    {
        NotYetComputed,
        Resident,
        Visitor,
        ServiceWorker,
        OfficeWorker,
        OtherWorker,
        Repair,
        Builder,
        HotelGuestTourist,
        HotelGuestBusiness
    }
}

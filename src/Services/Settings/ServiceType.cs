/*
 * Names the kind of tenant a service serves, with None at 0.
 */
namespace Game.Services.Settings
{
    public enum ServiceType
    {
        None,
        OfficeService,
        ResidentialService,
        HotelService,
        RetailService
    }
}

/*
 * Lists construction permission kinds with explicit values, Undefined being zero.
 */
namespace JalvaTro.Data
{
    public enum ConstructionPermitionType
    {
        Undefined = 0,

        Notification = 1,

        BuildingPermit = 2,

        PublicContract = 3,

        NotificationAbridgedProceeding = 4
    }
}

/*
 * Reuses the department list with route field "T" and route "ROOM.Departaments", opening Scheduled
 * for the tapped department.
 */
namespace RenteRo.Views.ROOM
{
    public class DepartamentsPage : ServicesReservation.Departaments.DepartamentsPage
    {
        public DepartamentsPage() : base("T", "ROOM.Departaments", x => new Scheduled(x)) { }
    }
}

namespace RenteRo.Views.Common.Models
{
    /// <summary>
    /// При вызове открывается searchbar
    /// </summary>
    interface ISearch
    {
        void SearchBarToggle();
    }
}

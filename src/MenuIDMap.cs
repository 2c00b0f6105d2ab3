/*
 * Plain holder for uniqID, menuID and groupID, all starting empty.
 */
namespace Sage.XA
{
    class MenuIDMap
    {
        public string uniqID, menuID, groupID;
        public MenuIDMap()
        {
            uniqID = "";
            menuID = "";
            groupID = "";
        }
    }
}

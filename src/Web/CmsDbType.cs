/*
 * Names database kinds, from SQL Server editions to Oracle and MySQL, plus NotSet and Current.
 */
namespace Telerik.Cms.Web
{
   enum CmsDbType
    {
        NotSet,
        Current,
        SqlExpress,
        SqlServer2000,
        SqlServer2005,
        Oracle,
        MySQL
    }
}

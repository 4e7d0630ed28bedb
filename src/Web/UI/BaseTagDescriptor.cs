/*
 * Describes the base header tag: a free href attribute and a target attribute offered with the
 * four standard frame targets.
 */
namespace Telerik.Cms.Web.UI
{
    internal class BaseTagDescriptor : TagDescriptor
    {
        public override string Name
        {
            get { return "base"; }
        }		

		protected override void AddAttributes()
		{
		    this.AddAttibute(new HeaderTagAttribute("href"));
            this.AddAttibute(new HeaderTagAttribute("target", "_blank", "_parent", "_self", "_top"));			
		}
    }
}

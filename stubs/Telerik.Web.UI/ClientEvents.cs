// Stand-in for the Telerik.Web.UI library: the small client script behind the controls' OnClient* handlers.
using System.Web.UI;

namespace Telerik.Web.UI
{
	/// <summary>
	/// Calls a page's named client handler the way the controls' callers expect:
	/// handler(senderElement, args), where args.get_node()/get_tab() give the item
	/// (get_value(), get_text(), get_attributes().getAttribute(key), get_element()),
	/// args.set_cancel(true) stops the postback and args.get_fileInputField() gives the file input.
	/// radopen(url, name) shows the window with that ID and returns it (setUrl, set_title,
	/// get_contentFrame, show, close); the content frame's radWindow is the same object.
	/// </summary>
	internal static class ClientEvents
	{
		private const string Script = @"
function webUI_item(el){return {get_element:function(){return el;},get_value:function(){return el.getAttribute('data-value');},get_text:function(){return el.textContent;},get_attributes:function(){return {getAttribute:function(k){return el.getAttribute('data-'+k);}};}};}
function webUI_raise(fn,id,el){var f=window[fn];if(typeof f!='function')return true;var c=false,i=webUI_item(el);
f(document.getElementById(id),{get_node:function(){return i;},get_tab:function(){return i;},get_fileInputField:function(){return el;},set_cancel:function(v){c=v;},get_cancel:function(){return c;}});return !c;}
function webUI_call(fn,a){var f=fn&&window[fn];if(typeof f=='function')f(a);}
function webUI_window(el){if(el.webUI)return el.webUI;var f=el.getElementsByTagName('iframe')[0];
var w={get_element:function(){return el;},get_contentFrame:function(){return f;},setUrl:function(u){f.src=u;},set_title:function(t){el.getElementsByTagName('em')[0].innerHTML=t;},
show:function(){el.style.display='block';webUI_call(el.getAttribute('data-onshow'),w);},close:function(){el.style.display='none';webUI_call(el.getAttribute('data-onclose'),w);}};
w.Close=w.close;f.radWindow=w;return el.webUI=w;}
function radopen(url,name){var el=document.querySelector('[data-window=""'+name+'""]');if(!el)return null;var w=webUI_window(el);if(url)w.setUrl(url);w.show();return w;}
";

		internal static void Register(Page page)
		{
			page.ClientScript.RegisterClientScriptBlock(typeof(ClientEvents), "webUI", Script, true);
		}

		/// <summary>An inline handler that calls the named function for the element it sits on.</summary>
		internal static string Call(string handler, string senderClientId)
		{
			return "return webUI_raise('" + handler + "','" + senderClientId + "',this);";
		}
	}
}

// Client side of SiteMapPanel: a click on a node posts its id back through the panel's hidden
// field and submit link; a node dragged onto another posts "src,trg" (dropped on it),
// "src,trg,above" or "src,trg,below" (dropped on its upper or lower edge).
var SiteMapPanel = {
	Create: function (id, hiddenId, submitId) {
		SiteMapPanel.hiddenId = hiddenId;
		SiteMapPanel.submitId = submitId;
		var wire = function () {
			var nodes = document.querySelectorAll("[id^='" + id + "_'] li > a[data-value]");
			for (var i = 0; i < nodes.length; i++)
				SiteMapPanel.Wire(nodes[i]);
		};
		if (document.readyState == "loading")
			document.addEventListener("DOMContentLoaded", wire);
		else
			wire();
	},
	Wire: function (node) {
		var value = node.getAttribute("data-value");
		if (value != "00000000-0000-0000-0000-000000000000")
		{
			node.draggable = true;
			node.addEventListener("dragstart", function (e) { e.dataTransfer.setData("text", value); });
		}
		node.addEventListener("dragover", function (e) { e.preventDefault(); });
		node.addEventListener("drop", function (e) {
			e.preventDefault();
			var src = e.dataTransfer.getData("text");
			if (!src || src == value)
				return;
			var box = node.getBoundingClientRect(), y = (e.clientY - box.top) / box.height;
			SiteMapPanel.Submit(src + "," + value + (y < 0.25 ? ",above" : y > 0.75 ? ",below" : ""));
		});
	},
	Submit: function (value) {
		document.getElementById(SiteMapPanel.hiddenId).value = value;
		var link = document.getElementById(SiteMapPanel.submitId);
		eval(decodeURIComponent(link.getAttribute("href").replace(/^javascript:/, "")));
	}
};

function TreeViewBeforeClickHandler(sender, args) {
	args.set_cancel(true);
	SiteMapPanel.Submit(args.get_node().get_value());
}

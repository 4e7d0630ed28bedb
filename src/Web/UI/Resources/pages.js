// Client side of the page editor (PageEditorBase, PageViewer, SiteMapPanel): the preview frame
// fills the height left in the window; the site map tree is remembered for the other scripts.
var cmsPageViewer = {
	viewport: null,
	navigation: null,
	RegisterViewport: function (id) {
		this.viewport = document.getElementById(id);
		this.Resize();
	},
	RegisterNavigation: function (id) {
		this.navigation = document.getElementById(id);
	},
	Resize: function () {
		var frame = this.viewport;
		if (!frame)
			return;
		var top = frame.getBoundingClientRect().top + (window.pageYOffset || 0);
		frame.style.height = Math.max(300, window.innerHeight - top - 20) + "px";
	}
};

var CmsPageViewer = {
	// toolsId holds the tab strip, multiPageId the tabs' views.
	Create: function (toolsId, multiPageId) {
		cmsPageViewer.tools = document.getElementById(toolsId);
		cmsPageViewer.multiPage = document.getElementById(multiPageId);
		window.addEventListener("resize", function () { cmsPageViewer.Resize(); });
		return cmsPageViewer;
	}
};

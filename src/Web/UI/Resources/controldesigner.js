// The page editor's control designers (ControlDesigner.cs, CmsControlDesigner.cs, ControlEditor.cs):
// ControlManager.Create makes the global "controlManager"; OverlayUI.Create (EditPage.cs) makes
// "overlayUI", which turns on the stylesheet of the chosen edit mode and marks zones and controls.
var ControlManager = {
	Create: function (appPath, refresh) {
		window.controlManager = new ControlManager.Manager(appPath, refresh);
	}
};

ControlManager.Manager = function (appPath, refresh) {
	function target(el, zone, index) {
		if (!el)
			return;
		el.ondragover = function (e) { e.preventDefault(); el.className = "cmsCtrlTarget cmsCtrlTargetOver"; };
		el.ondragleave = function () { el.className = "cmsCtrlTarget"; };
		el.ondrop = function (e) {
			e.preventDefault();
			e.stopPropagation();
			var d = toolbox.dragged;
			// A control moved down its own zone lands one place higher once it is taken out.
			var i = d && d.move && d.zone == zone && d.ordinal < index ? index - 1 : index;
			toolbox.Drop(zone, i);
		};
	}
	// The designer's title drags the control; the targets above and below it take drops.
	this.AddControl = function (designerId, titleId, ordinal, controlId, containerId) {
		var zone = containerId.toLowerCase(), title = document.getElementById(titleId);
		title.draggable = true;
		title.ondragstart = function (e) {
			toolbox.dragged = { move: controlId, zone: zone, ordinal: ordinal };
			e.dataTransfer.setData("text", controlId);
		};
		target(document.getElementById(designerId + "_trga"), zone, ordinal);
		target(document.getElementById(designerId + "_trgb"), zone, ordinal + 1);
	};
	// Opens the control properties dialog; it is given its address or just the control's id.
	this.EditControl = function (url) {
		if (url.indexOf("?") < 0)
			url = appPath + "sitefinity/admin/CtrlProps.aspx?sfctrlid=" + url;
		window.ctrlPropsWin = radopen(url, "CtrlProps");
	};
	// Called by the dialog after a save: closes it and shows the controls again.
	this.Refresh = function () {
		if (window.ctrlPropsWin)
			ctrlPropsWin.close();
		needToConfirm = false;
		new Function(refresh)();
	};
};

var OverlayUI = {
	Create: function (wrapperId, everythingId, mode, selectId) {
		window.overlayUI = new OverlayUI.UI(wrapperId, everythingId, mode);
	}
};

OverlayUI.UI = function (wrapperId, everythingId, mode) {
	// The chosen mode's stylesheet loses its title, which makes it apply always; the other is off.
	var links = document.getElementsByTagName("link");
	for (var i = 0; i < links.length; i++)
		if (links[i].title == mode)
			links[i].removeAttribute("title");
		else if (links[i].title == "Classic" || links[i].title == "Overlay")
			links[i].disabled = true;
	document.getElementById(wrapperId).className = "theWrapper " + mode;

	function hover(el) {
		el.onmouseover = function (e) { e.stopPropagation(); el.className += " hover"; };
		el.onmouseout = function () { el.className = el.className.replace(/ hover/g, ""); };
	}
	// A zone: a click picks it in the toolbox, a drop puts the control at its end.
	this.AddContainer = function (id, hasTemplateControls) {
		var el = document.getElementById(id), area = el.getElementsByTagName("div")[1];
		var zone = area.id.toLowerCase();
		if (hasTemplateControls)
			el.className += " hasTemplateControls";
		hover(el);
		el.onclick = function () { toolbox.SelectZone(zone); };
		el.ondragover = function (e) { e.preventDefault(); };
		el.ondrop = function (e) { e.preventDefault(); toolbox.Drop(zone, null); };
	};
	// A control that renders nothing is marked, so the mode's stylesheet can give it room.
	this.AddControl = function (id) {
		var el = document.getElementById(id);
		hover(el);
		if (!el.offsetHeight)
			el.className += " emptyControl";
	};
};

// The page editor's toolbox (Toolbox.cs, ToolBar.cs): ToolBox.Create makes the global "toolbox".
// A click on an item (or dragging it onto a zone or a drop target) picks it; the Add button or the
// drop posts the pick ("sel"), the zone and the index ("tIdx"); moves post through "moveCtrl".
var ToolBox = {
	Create: function (id, refresh, drag, appPath) {
		window.toolbox = new ToolBox.Box(id, refresh, appPath);
	}
};

ToolBox.Box = function (id, refresh, appPath) {
	var me = this;
	function el(name) { return document.getElementById(id + "_" + name); }
	function go(params) {
		var query = location.search.replace(/^\?/, "").split("&").filter(function (p) {
			return p && !(p.split("=")[0] in params);
		});
		for (var name in params)
			query.push(name + "=" + encodeURIComponent(params[name]));
		needToConfirm = false;
		location.href = location.pathname + "?" + query.join("&");
	}
	function post(button, item, zone, index) {
		el("sel").value = item;
		el("tIdx").value = index == null ? "" : index;
		if (zone)
			el("addCtrl_zns").value = zone;
		cmscancelsubmit = false;
		needToConfirm = false;
		el(button).click();
	}
	this.RefreshNeeded = false;
	this.dragged = null;

	this.Toggle = function () {
		var panel = el("controlsContainer"), open = panel.style.display == "none";
		panel.style.display = open ? "" : "none";
		el("status").value = open ? "ex" : "";
		el("expandCollapseLink").title = open ? collapseText : expandText;
		document.forms[0].className = open ? "coll" : "ex";
	};
	this.Select = function (item) {
		var items = el("controlsLoader").getElementsByTagName("div");
		for (var i = 0; i < items.length; i++)
			if (items[i].getAttribute("controlId"))
				items[i].className = items[i] == item ? "ControlItem selected" : "ControlItem";
		el("sel").value = item.getAttribute("controlId");
	};
	this.SelectZone = function (zone) {
		el("addCtrl_zns").value = zone;
	};
	// A toolbox item (dragged = {add: key}) or a placed control (dragged = {move: id}) dropped into
	// a zone at an index.
	this.Drop = function (zone, index) {
		var d = me.dragged;
		me.dragged = null;
		if (d && d.add)
			post("addCtrl", d.add, zone, index);
		else if (d && d.move)
			post("moveCtrl", d.move, zone, index);
	};
	this.SetTheme = function (templatesId, themesId) {
		var params = { cmstheme: document.getElementById(themesId).value };
		if (templatesId)
			params.cmstemplate = document.getElementById(templatesId).value;
		go(params);
	};
	this.CopyLanguageVersion = function (listId) {
		var lang = document.getElementById(listId).value;
		if (lang != "0")
			go({ cmslangid: lang });
	};
	this.UploadControl = function () {
		window.uplCtrlsWin = radopen(appPath + "sitefinity/admin/UploadControls.aspx", "UplCtrls");
	};
	this.Refresh = function () {
		needToConfirm = false;
		new Function(refresh)();
	};

	var items = el("controlsLoader").getElementsByTagName("div");
	for (var i = 0; i < items.length; i++) {
		if (!items[i].getAttribute("controlId"))
			continue;
		items[i].draggable = true;
		items[i].onclick = function () { me.Select(this); };
		items[i].ondragstart = function (e) {
			me.dragged = { add: this.getAttribute("controlId") };
			e.dataTransfer.setData("text", me.dragged.add);
		};
	}
};

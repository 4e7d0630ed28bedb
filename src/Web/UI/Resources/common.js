// Shared admin script: TogglePanel shows or hides a panel (help boxes, drop-down panels).
function TogglePanel(id) {
	var panel = document.getElementById(id);
	if (panel)
		panel.style.display = panel.style.display == "none" ? "" : "none";
}

// Page editor (ToolBar.cs): its dialog windows (control properties, control upload) call
// OnClientShow when they open; the window takes the title of the page it shows once loaded.
function OnClientShow(win) {
	var frame = win.get_contentFrame();
	frame.onload = function () {
		try { win.set_title(frame.contentWindow.document.title); } catch (e) { }
	};
}

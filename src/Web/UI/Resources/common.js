// Shared admin script: TogglePanel shows or hides a panel (help boxes, drop-down panels).
function TogglePanel(id) {
	var panel = document.getElementById(id);
	if (panel)
		panel.style.display = panel.style.display == "none" ? "" : "none";
}

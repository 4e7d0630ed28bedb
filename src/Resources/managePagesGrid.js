// The all-pages grid's client script: CheckBoxIDs (declared by ManagePagesGrid) holds the header
// check box first, then the row check boxes that may be checked.
function ChangeAllCheckBoxStates(checkState) {
	if (typeof CheckBoxIDs == "undefined")
		return;
	for (var i = 1; i < CheckBoxIDs.length; i++) {
		var box = document.getElementById(CheckBoxIDs[i]);
		if (box && !box.disabled)
			box.checked = checkState;
	}
}

// Checks the header box when every row box is checked, and clears it otherwise.
function ChangeHeaderAsNeeded() {
	if (typeof CheckBoxIDs == "undefined" || CheckBoxIDs.length < 2)
		return;
	var all = true;
	for (var i = 1; i < CheckBoxIDs.length; i++) {
		var box = document.getElementById(CheckBoxIDs[i]);
		if (box && !box.checked)
			all = false;
	}
	var header = document.getElementById(CheckBoxIDs[0]);
	if (header)
		header.checked = all;
}

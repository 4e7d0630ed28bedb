// The history tab's client script (PageHistory registers it and calls PageHistory.Create).
var pageHistory = null;

var PageHistory = {
	// appPath: the application path ending in "/"; modeKey, versionKey: the query keys of the
	// preview (cmspagemode, pageversion); hiddenId: the field that carries the chosen version on
	// postback; rollbackRef, restoreRef: the postback scripts of the two actions.
	Create: function (appPath, modeKey, versionKey, hiddenId, rollbackRef, restoreRef) {
		pageHistory = {
			// Opens the version of the page at url (relative to the application) in the preview
			// window.
			PreviewVersion: function (url, version) {
				var address = appPath + url + (url.indexOf("?") < 0 ? "?" : "&") + modeKey + "=preview&" + versionKey + "=" + version;
				if (typeof radopen == "function" && radopen(address, "preview"))
					return;
				window.open(address, "preview");
			},
			Rollback: function (version) {
				pageHistory.Post(version, rollbackRef);
			},
			Restore: function (version) {
				pageHistory.Post(version, restoreRef);
			},
			Post: function (version, postBackRef) {
				document.getElementById(hiddenId).value = version;
				eval(postBackRef);
			}
		};
		return pageHistory;
	}
};

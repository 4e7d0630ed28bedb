// Stand-in for the Telerik.Localization library's language bar script.
var LanguageBar = {
	// Makes each link of the language list post back: "cult" in the postback reference's
	// argument (e.g. "select:cult") becomes the link's data-culture value, and the form posts to
	// the address of that culture, so the page answers in it.
	Create: function (formId, listId, appPath, selectedLanguage, postBackReference, defaultCulture, persistenceMode) {
		var list = document.getElementById(listId);
		if (!list)
			return;
		var links = list.getElementsByTagName("a");
		for (var i = 0; i < links.length; i++) {
			var culture = links[i].getAttribute("data-culture");
			if (!culture)
				continue;
			if (!links[i].getAttribute("href"))
				links[i].setAttribute("href", "#");
			links[i].onclick = new Function("var form = document.getElementById('" + formId + "'); form.action = LanguageBar.Url('"
				+ appPath + "','" + selectedLanguage + "','" + culture + "','" + defaultCulture + "','" + persistenceMode + "'); "
				+ postBackReference.replace(":cult'", ":" + culture + "'") + "; return false;");
		}
	},

	// The current address in the culture: its path's first segment (QueryString) or its
	// "sflang" query key (Cookie); other modes keep the address.
	Url: function (appPath, selectedLanguage, culture, defaultCulture, persistenceMode) {
		var path = location.pathname, query = location.search;
		if (persistenceMode == "QueryString") {
			path = path.substring(appPath.length);
			if (selectedLanguage && path.toLowerCase().indexOf(selectedLanguage.toLowerCase() + "/") == 0)
				path = path.substring(selectedLanguage.length + 1);
			path = appPath + (culture.toLowerCase() == defaultCulture.toLowerCase() ? "" : culture + "/") + path;
		}
		else if (persistenceMode == "Cookie") {
			query = query.replace(/[?&]sflang=[^&]*/g, "").replace(/^&/, "?");
			query = (query ? query + "&" : "?") + "sflang=" + culture;
		}
		return path + query;
	}
};

// Stand-in for the Telerik.Localization library's language bar script.
var LanguageBar = {
	// Makes each link of the language list post back: "cult" in the postback reference's
	// argument (e.g. "select:cult") becomes the link's data-culture value.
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
			links[i].onclick = new Function(postBackReference.replace(":cult'", ":" + culture + "'") + "; return false;");
		}
	}
};

// Shows or hides the list of pages that use a template (TemplatePages.ascx).
function togglePages(link) {
	var list = link.nextSibling;
	while (list && list.nodeType != 1)
		list = list.nextSibling;
	if (list)
		list.style.display = list.style.display == 'none' ? 'block' : 'none';
	return false;
}

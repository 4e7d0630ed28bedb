// The RSS settings control's page tree is shown only while "chosen pages" is picked.
function toggleTreeView(treeId, value) {
	var tree = document.getElementById(treeId);
	if (tree)
		tree.style.display = value == 'all' ? 'none' : '';
}

function setOnLoad(treeId, value) {
	window.addEventListener('load', function () { toggleTreeView(treeId, value); });
}

// The control upload dialog (ControlUploader.cs): each upload choice enables only its own fields,
// and a chosen .ascx file names the control when no name was given.
var CmsControlUploader = {
	Create: function (id) {
		function el(name) { return document.getElementById(id + "_" + name); }
		var ascx = el("rbUploadAscx"), dll = el("rbUploadDLL");
		function sync() {
			el("fs1").disabled = !ascx.checked;
			el("fs2").disabled = !dll.checked;
		}
		ascx.onclick = dll.onclick = sync;
		sync();
		CmsControlUploader.nameField = el("ControlName");
	}
};

function OnAscxFileSelected(sender, args) {
	var name = CmsControlUploader.nameField, file = args.get_fileInputField().value.replace(/^.*[\\\/]/, "");
	if (name && !name.value && /\.ascx$/i.test(file))
		name.value = file.replace(/\.ascx$/i, "");
}

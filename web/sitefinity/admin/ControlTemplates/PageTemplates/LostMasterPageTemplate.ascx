<%@ Control Language="C#" %>
<div class="mess"><p class="head"><strong>This template cannot be displayed.</strong> Its master page is missing from ~/App_Master/.</p>
<p>Upload the master page again, or delete the template.</p></div>

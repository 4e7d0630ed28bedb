<%@ Control Language="C#" %>
<div class="mess"><p class="head"><strong>This page cannot be displayed.</strong> The master page of its template is missing from ~/App_Master/.</p>
<p>Upload the master page again, or pick another template for the page.</p></div>

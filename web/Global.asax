<%@ Application Language="C#" %>
<script runat="server">
	// Pages cached in the AspNet caching mode all run as the entry point and vary by "cms":
	// one cache entry for each URL asked for.
	public override string GetVaryByCustomString(HttpContext context, string custom)
	{
		return custom == "cms" ? context.Request.RawUrl : base.GetVaryByCustomString(context, custom);
	}
</script>

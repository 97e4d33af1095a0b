namespace RaldaDex.ClientSide
{
	internal sealed class RegisterScripts : System.Web.UI.Page
	{
		/// <summary>
		/// Attaches an embedded script resource to the current page, unless it is already registered.
		///  This is _NOT_ thread-safe as it depends on the current _http-context_
		/// </summary>
		/// <param name="ResourceName">Only the name of the resource to load</param>
		public void RegisterScriptResource(string ResourceName)
		{
			// Needs a request in progress whose handler is a Page; outside a Web Forms request
			// there is no page to attach the script to.
			System.Web.UI.Page Handler = System.Web.HttpContext.Current.Handler as System.Web.UI.Page;
			// Keyed by this type and the resource name, so a repeat call with the same name is
			// skipped.
			if (!Handler.ClientScript.IsStartupScriptRegistered(this.GetType(), ResourceName))
			{
				Handler.ClientScript.RegisterClientScriptResource(this.GetType(), ResourceName);
			}
		} // RegisterScriptResource
	} // RegisterScripts
} // namespace

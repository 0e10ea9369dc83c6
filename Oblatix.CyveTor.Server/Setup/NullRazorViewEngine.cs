/*
 * Implements IRazorViewEngine with every member throwing NotSupportedException. Any attempt to
 * find, get or resolve a Razor view or page through this engine therefore fails immediately
 * instead of returning a not-found result.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewEngines;

namespace Oblatix.CyveTor.Server.Setup;

public class NullRazorViewEngine : IRazorViewEngine
{
    public ViewEngineResult FindView(ActionContext context, string viewName, bool isMainPage)
	{
		throw new NotSupportedException();
	}

	public ViewEngineResult GetView(string? executingFilePath, string viewPath, bool isMainPage)
	{
		throw new NotSupportedException();
	}

	public RazorPageResult FindPage(ActionContext context, string pageName)
	{
		throw new NotSupportedException();
	}

	public RazorPageResult GetPage(string? executingFilePath, string pagePath)
	{
		throw new NotSupportedException();
	}

	public string GetAbsolutePath(string? executingFilePath, string pagePath)
	{
		throw new NotSupportedException();
	}
}

/*
 * Implements ITempDataProvider with load and save both throwing NotSupportedException, so any use
 * of TempData through it fails at once.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Oblatix.CyveTor.Server.Setup;

public class NullTempDataProvider : ITempDataProvider
{
	public IDictionary<string, object?> LoadTempData(HttpContext context)
	{
		throw new NotSupportedException();
	}

	public void SaveTempData(HttpContext context, IDictionary<string, object?> values)
	{
		throw new NotSupportedException();
	}
}

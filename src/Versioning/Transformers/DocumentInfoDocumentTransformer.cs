/*
 * Fills the info section of each versioned OpenAPI document from the matching API version
 * description. The document name is matched to a version group name. On a match, the title is
 * fixed and the version string comes from the API version. The description is a fixed sentence
 * plus a deprecation note, the sunset date and an HTML list of the sunset links of type text/html.
 * Documents with no matching group keep their existing info.
 */
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Asp.Versioning.ApiExplorer;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.Extensions.Primitives;
using Microsoft.OpenApi;

namespace AppEngine.Versioning.Transformers;

public class DocumentInfoDocumentTransformer : IOpenApiDocumentTransformer
{
    private IApiVersionDescriptionProvider provider;
    public DocumentInfoDocumentTransformer(IApiVersionDescriptionProvider apiVersionDescriptionProvider)
    {
        provider = apiVersionDescriptionProvider;
    }

    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        // Takes the first description whose group name equals the document name, or null when none
        // does.
        var descriptionforDoc = provider.ApiVersionDescriptions.FirstOrDefault(d => d.GroupName == context.DocumentName);

        if (descriptionforDoc is not null)
        {
            document.Info = CreateInfoForApiVersion(descriptionforDoc);
        }

        return Task.CompletedTask;
    }


    private static OpenApiInfo CreateInfoForApiVersion(ApiVersionDescription description)
    {
        var sb = new StringBuilder("An example about how to use route versioning in a Minimal API project.");

        var info = new OpenApiInfo
        {
            Title = "Route Versioning Web API",
            Version = description.ApiVersion.ToString(),
        };

        if (description.IsDeprecated)
        {
            sb.Append(" This API version has been deprecated.");
        }

        if (description.SunsetPolicy is { } policy)
        {
            if (policy.Date is { } sunsetDate)
            {
                // ToShortDateString formats the date with the current culture, so the wording of
                // the date depends on the server's locale.
                sb.Append(" The API will be sunset on ")
                  .Append(sunsetDate.Date.ToShortDateString())
                  .Append('.');
            }

            if (policy.HasLinks)
            {
                sb.AppendLine();
                // The flag writes the heading and opening <ul> once, and only if at least one
                // text/html link exists; links of other types alone leave just the line break.
                var setLinks = false;

                for (var i = 0; i < policy.Links.Count; i++)
                {
                    var link = policy.Links[i];

                    if (link.Type == "text/html")
                    {
                        if (!setLinks)
                        {
                            sb.Append("<h4>Links</h4><ul>");
                            setLinks = true;
                        }

                        sb.Append("<li><a href=\"");
                        sb.Append(link.LinkTarget.OriginalString);
                        sb.Append("\">");
                        // An empty or missing title falls back to the link target, so the anchor
                        // always has visible text.
                        sb.Append(StringSegment.IsNullOrEmpty(link.Title) ? link.LinkTarget.OriginalString : link.Title.ToString());
                        sb.Append("</a></li>");
                    }
                }

                // Closes the list only when it was opened above, which keeps the tags balanced.
                if (setLinks)
                {
                    sb.Append("</ul>");
                }
            }
        }

        info.Description = sb.ToString();

        return info;
    }
}

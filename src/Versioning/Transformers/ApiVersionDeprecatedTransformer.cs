/*
 * Operation transformer that marks an OpenAPI operation as deprecated when its API description is
 * deprecated.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi;

namespace AppEngine.Versioning.Transformers;

public class ApiVersionDeprecatedTransformer : IOpenApiOperationTransformer
{
    public Task TransformAsync(OpenApiOperation operation, OpenApiOperationTransformerContext context, CancellationToken cancellationToken)
    {
        // The compound OR keeps the flag true if it is already set, so this step never clears
        // deprecation.
        operation.Deprecated |= context.Description.IsDeprecated;

        return Task.CompletedTask;
    }
}

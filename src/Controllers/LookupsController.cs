/*
 * Replaces the lookups held for one system by sending them in a JSON PUT, and reports a failed
 * call only by throwing.
 */
using System.Threading.Tasks;
using RemoteClockingIntegration.Classes.Rest;
using RestSharp;

#nullable enable
namespace RemoteClockingIntegration.Classes.Controllers;

public static class LookupsController
{
    public static async Task UpdateLookups(string systemId, Lookups[] lookups)
    {
        var request = new RestRequest($"/account/lookups/{systemId}", Method.PUT)
        {
            RequestFormat = DataFormat.Json,
        };

        request.AddJsonBody(new LookupsUpdateRequest()
        {
            lookups = lookups,
        });

        var result = await ApiService.Execute<LookupsUpdateResponse>(request);

        // Any result that is not OK throws with its Message; success returns nothing.
        if (!result.OK)
        {
            throw new System.Exception(result.Message);
        }
    }
}

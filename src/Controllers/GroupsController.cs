/*
 * Sends one system's employee groups, time groups and job descriptions to the service with a JSON
 * PUT, and throws with the service's message when the result is not OK.
 */
using System.Threading.Tasks;
using RemoteClockingIntegration.Classes.Rest;
using RestSharp;

#nullable enable
namespace RemoteClockingIntegration.Classes.Controllers;

public static class GroupsController
{
    public static async Task UpdateGroups(string systemId, Group[] employeeGroups, Group[] timeGroups, Group[] jobDescriptions)
    {
        // The system is named only in the path; the body carries just the three Group arrays.
        var request = new RestRequest($"/account/groups/{systemId}", Method.PUT)
        {
            RequestFormat = DataFormat.Json,
        };

        request.AddJsonBody(new GroupsUpdateRequest()
        {
            employeeGroups = employeeGroups,
            timeGroups = timeGroups,
            jobDescriptions = jobDescriptions,
        });

        var result = await ApiService.Execute<GroupsUpdateResponse>(request);

        if (!result.OK)
        {
            throw new System.Exception(result.Message);
        }
    }
}

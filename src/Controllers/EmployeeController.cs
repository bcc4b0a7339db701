/*
 * Sends the given employees to the service's employee sync endpoint as a JSON POST, each flattened
 * to one comma-joined string, and turns a result that is not OK into an exception carrying the
 * service's message.
 */
using System.Linq;
using System.Threading.Tasks;
using RemoteClockingIntegration.Classes.Rest;
using RestSharp;

#nullable enable
namespace RemoteClockingIntegration.Classes.Controllers;

public static class EmployeeController
{
    public static async Task Sync(Employee[] employees, string systemId)
    {
        var request = new RestRequest("/employee/sync", Method.POST)
        {
            RequestFormat = DataFormat.Json,
        };

        // One comma-joined line per employee, in the field order that the service reads.
        request.AddJsonBody(new EmployeeSyncRequest()
        {
            employees = employees.Select(e => string.Join(",",
                e.number, e.firstName, e.lastName, e.isActive ? "+" : "-", e.companyId,
                e.employeeGroupId, e.timeGroupId, e.jobDescriptionId, e.timeId, systemId)).ToArray(),
        });

        var result = await ApiService.Execute<EmployeeSyncResponse>(request);

        if (!result.OK)
        {
            throw new System.Exception(result.Message);
        }
    }
}

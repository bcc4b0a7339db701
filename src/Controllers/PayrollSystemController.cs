/*
 * Renames one payroll system by sending the new name in a JSON PUT to that system's name path.
 */
using System.Threading.Tasks;
using RemoteClockingIntegration.Classes.Rest;
using RestSharp;

#nullable enable
namespace RemoteClockingIntegration.Classes.Controllers;

public static class PayrollSystemController
{
    public static async Task UpdatePayrollSystemName(string systemId, string name)
    {
        var request = new RestRequest($"/account/payroll-system/{systemId}/name", Method.PUT);

        request.AddJsonBody(new UpdatePayrollSystemNameRequest()
        {
            name = name,
        });

        var result = await ApiService.Execute<UpdatePayrollSystemNameResponse>(request);

        // A result that is not OK becomes an exception carrying its Message, so callers need no
        // result check.
        if (!result.OK)
        {
            throw new System.Exception(result.Message);
        }
    }
}

/*
 * A company found under the SAGA root: its code (the name of the folder that holds it), the name
 * shown in the lists and the path of its Firebird database.
 */
namespace RENRENOR.Core;

public sealed class SagaCompany
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string DatabasePath { get; set; } = "";

    public override string ToString() => Name;
}

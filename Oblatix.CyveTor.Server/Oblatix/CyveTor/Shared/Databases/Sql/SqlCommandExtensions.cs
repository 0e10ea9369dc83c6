using System.Data.Common;

namespace Oblatix.CyveTor.Shared.Databases.Sql;

public static class SqlCommandExtensions
{
    /// <summary>
    /// A command whose values travel as parameters ("@name"), which every provider accepts.
    /// </summary>
    public static DbCommand CreateCommand(this DbConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
        return command;
    }
}

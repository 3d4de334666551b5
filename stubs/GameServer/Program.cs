// Stand-in for the game's user server: answers the mod's users/*.php calls from users.csv (id, login name, password, display name, crowns, kudos).
// A client that uses it as its HTTP proxy reaches it under any host name; it routes by path.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;

string[][] rows = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "users.csv")).Select(line => line.Split(',')).ToArray();
string[][] users = rows.Skip(1).ToArray();
WebApplication app = WebApplication.Create(args);
app.MapGet("/users/verifyCredentials.php", (string ign, string pswd) =>
    string.IsNullOrEmpty(ign) || string.IsNullOrEmpty(pswd) ? "Invalid parameters." : users.FirstOrDefault(user => user[1] == ign && user[2] == pswd)?[0] ?? "-1");
app.MapGet("/users/getUsername.php", (string discId) => Value(discId, "name"));
app.MapGet("/users/getCrownCount.php", (string discId, string dataValue) => Value(discId, dataValue));
app.Run();

string Value(string discId, string column)
{
    return users.FirstOrDefault(user => user[0] == discId)?[Array.IndexOf(rows[0], column)];
}

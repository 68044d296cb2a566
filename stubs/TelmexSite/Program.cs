// Stand-in for the conference booking web site that TelmexService posts its forms to, a server that can't be had here.
// It is not that site: it answers only the two forms the library posts, keeps sessions, temporary keys and booked rooms
// in memory, and listens on 127.0.0.1 only. Clients reach it by taking it as their HTTP proxy; the site's address stays.
// Settings (appsettings.json, or the command line as --name value): port, user, secret, localNumber, remoteNumber.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;

var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
var config = app.Configuration;
var keys = new ConcurrentDictionary<string, string>(); // session id -> temporary key issued to it, "" when none
var lastRoom = 99;

app.MapPost("/index.php", (HttpContext context) =>
{
    var form = context.Request.Form;
    if (form["user"] != config["user"] || form["passwd"] != config["secret"])
        return LoginPage("Usuario o clave incorrectos.");
    var id = RandomNumberGenerator.GetHexString(32);
    keys[id] = "";
    context.Response.Cookies.Append("sesion", id);
    return Page("<a href=\"meeting/admin3.php\">Conferencias</a>");
});

app.MapPost("/meeting/admin3.php", (HttpContext context) =>
{
    var form = context.Request.Form;
    var id = context.Request.Cookies["sesion"];
    if (id == null || !keys.TryGetValue(id, out var key))
        return LoginPage("Debe ingresar primero.");
    var error = Check(form);
    if (error != null)
        return Page("Error: " + error);
    if (form["Submit"] == "Crear")
    {
        key = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
        keys[id] = key;
        return Page("<form method=\"post\"><input type=\"hidden\" name=\"clave_temp\" value = \"" + key + "\">"
            + "Clave de validacion: <input name=\"validacion\"> Mail: <input name=\"responsable_mail\">"
            + "<input type=\"submit\" name=\"Submit\" value=\"Validar\"></form>");
    }
    if (form["Submit"] != "Validar" || key == "" || form["validacion"] != key || form["clave_temp"] != key)
        return Page("Error: clave de validacion incorrecta.");
    if (string.IsNullOrWhiteSpace(form["responsable_mail"]))
        return Page("Error: falta el mail del responsable.");
    if (lastRoom == 999)
        return Page("Error: no hay salas libres.");
    keys[id] = "";
    var room = Interlocked.Increment(ref lastRoom);
    var pin = RandomNumberGenerator.GetInt32(100000).ToString("D5");
    return Page("El numero de sala correspondiente es:" + room + "<br>La clave para ingresar a la conferencia es:" + pin
        + "<br>El numero de acceso al servicio es: " + config["localNumber"] + " (ARGENTINA) o " + config["remoteNumber"] + " (exterior)");
});

app.Run("http://127.0.0.1:" + config["port"]);

static IResult Page(string body) => Results.Content("<html><body>" + body + "</body></html>", "text/html");

static IResult LoginPage(string error) => Page(error + "<form method=\"post\" action=\"/index.php\"><input name=\"user\">"
    + "<input name=\"passwd\" type=\"password\"><input type=\"submit\" name=\"Submit\" value=\"Aceptar\"></form>");

static string Check(IFormCollection form)
{
    if (string.IsNullOrWhiteSpace(form["descripcion_c"]) || string.IsNullOrWhiteSpace(form["responsable_c"]))
        return "faltan la descripcion o el responsable.";
    if (!DateTime.TryParseExact(form["x_ano_c"] + "-" + form["x_mes_c"] + "-" + form["x_dia_c"] + " " + form["x_hora_c"],
            "yyyy-M-d HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
        return "fecha u hora invalida.";
    if (!int.TryParse(form["participantes_c"], out var participants) || participants < 2)
        return "se necesitan al menos 2 participantes.";
    if (!TimeSpan.TryParseExact(form["duracion_c"], "hh\\:mm", CultureInfo.InvariantCulture, out var duration)
            || duration.TotalMinutes < 30 || duration.TotalMinutes % 30 != 0)
        return "la duracion va en pasos de 30 minutos.";
    return null;
}

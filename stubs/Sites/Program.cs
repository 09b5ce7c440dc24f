// Replacement for the four web sites that FuelLibrary and ReminderTask call and that cannot be reached here:
// Google's geocoder, HP's price list, BP's price page with its spreadsheet, and Shell's pricing board. The code
// reaches it through http_proxy, so its URLs stay as they are. Every answer is computed from the files in data/.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

ReplacementSites.Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5081").WaitForShutdown();

public static class ReplacementSites
{
    public static WebApplication Start(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Urls.Add(url);

        // The place of the gazetteer nearest to the point: town, then state, then country. With no place within five
        // degrees, as far out at sea, there are no results.
        app.MapGet("/maps/api/geocode/json", (string latlng) =>
        {
            double[] point = latlng.Split(',').Select(Number).ToArray();
            Func<string[], double> distance = p => Math.Pow(Number(p[5]) - point[0], 2) + Math.Pow(Number(p[6]) - point[1], 2);
            string[] place = Table("places.csv").Skip(1).OrderBy(distance).First();
            if (distance(place) > 25)
            {
                return Results.Json(new { results = new object[0] });
            }
            var components = new[]
            {
                new { long_name = place[0], short_name = place[0] },
                new { long_name = place[1], short_name = place[2] },
                new { long_name = place[3], short_name = place[4] }
            };
            return Results.Json(new { results = new[] { new { address_components = components } } });
        });

        app.MapGet("/StateDistrictMap_4/fetchmshsdprice.jsp", () =>
        {
            string[][] towns = Table("hp.csv");
            var markers = new XElement("markers", towns.Skip(1).Select(t => new XElement("marker", towns[0].Select((name, i) => new XAttribute(name, t[i])))));
            return Results.Text(markers.ToString(), "text/xml");
        });

        app.MapGet("/YourCorner/PetroPrice.aspx", () =>
            Results.Text("<html><body><a id=\"lnkExcelFile\" href=\"../Files/PetroPrices\">Price list</a></body></html>", "text/html"));

        app.MapGet("/Files/PetroPrices.xlsx", () => Results.File(Workbook(Table("bp.csv")), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"));

        app.MapGet("/products-services/on-the-road/fuels/fuel-pricing/pricing-board.html", () =>
        {
            string rows = string.Concat(Table("shell.csv").Select((row, i) => "<tr>" + string.Concat(row.Select(v => i == 0 ? "<th>" + v + "</th>" : "<td>" + v + "</td>")) + "</tr>"));
            return Results.Text("<html><body><table id=\" grey_global_table outer auto_width_left non_striped\">" + rows + "</table></body></html>", "text/html");
        });

        app.Start();
        return app;
    }

    private static string[][] Table(string file)
    {
        return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "data", file)).Select(line => line.Split(',')).ToArray();
    }

    private static double Number(string value)
    {
        return double.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// An .xlsx of one sheet holding the rows, written by ClosedXML: numbers as values, text in the shared strings.
    /// </summary>
    private static byte[] Workbook(string[][] rows)
    {
        using (var workbook = new XLWorkbook())
        {
            workbook.AddWorksheet("Prices").Cell(1, 1).InsertData(rows.Select(row => row.Select(value =>
                double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? (object)number : value)));
            var file = new MemoryStream();
            workbook.SaveAs(file);
            return file.ToArray();
        }
    }
}

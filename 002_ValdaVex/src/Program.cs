using ValdaVex.Extensions;

var builder = WebApplication.CreateBuilder(args);
builder.AddBeasLogging();
builder.AddBeasHosting();

var app = builder.Build();
app.Run();

public partial class Program;

global using Microsoft.AspNetCore.Mvc;
global using System.Linq.Expressions;

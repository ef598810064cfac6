using System.Net.Http;

namespace ZenteRen
{
}

using IniParser.Model;

namespace TeldaDor.Common.Configuration
{
	public class ProxyModel
	{
		/// <summary>
		/// Proxy URL
		/// </summary>
		public string Url { get; private set; }

		/// <summary>
		/// Proxy user
		/// </summary>
		public string User { get; private set; }

		/// <summary>
		/// Proxy password
		/// </summary>
		public string Password { get; private set; }

		/// <summary>
		/// Is proxy server enabled
		/// </summary>
		public bool IsProxyEnabled
		{
			// Any non-empty URL enables the proxy. There are no other switches.
			get { return !string.IsNullOrEmpty(Url); }
		}

		/// <summary>
		/// Is user specified
		/// </summary>
		public bool IsUserSet
		{
			get { return !string.IsNullOrEmpty(User); }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="url"></param>
		/// <param name="user"></param>
		/// <param name="password"></param>
		private ProxyModel(string url, string user, string password)
		{
			Url = url;
			User = user;
			Password = password;
		}

		/// <summary>
		/// Load data
		/// </summary>
		/// <param name="iniproxy">ini object</param>
		/// <returns></returns>
		public static ProxyModel Load(KeyDataCollection iniproxy)
		{
			// A missing section gives a model with the proxy disabled.
			if (iniproxy == null)
			{
				return new ProxyModel(null, null, null);	
			}

			var url = iniproxy["url"];
			var user = iniproxy["user"];
			var password = iniproxy["password"];

			return new ProxyModel(url, user, password);
		}
	}
}

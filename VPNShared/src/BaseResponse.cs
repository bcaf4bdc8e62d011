/*
 * Generic API envelope of meta, messages and a data block; Result reads data.response, so data
 * must be set first.
 */
using System.Collections.Generic;

namespace VPNShared
{
	public class BaseResponse<TResponse>: IBaseResponse
	{
		public BaseResponse()
		{
		}

		public Meta meta { get; set; }
		public List<Message> messages { get; set; }
		public Data<TResponse> data { get; set; }

		public IData idata
		{
			get { return this.data; }
		}

		public TResponse Result
		{
			get
			{
				return data.response;
			}
		}
	}
}

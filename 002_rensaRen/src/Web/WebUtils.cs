using System;
using System.Net;
using System.Threading.Tasks;

namespace rensaRen.Web
{
    /// <summary>
    /// Вспомогательные методы работы с сетью
    /// </summary>
    public static class WebUtils
    {
        /// <summary>
        /// WebClient с настройками прокси LanleTro
        /// </summary>
        public static WebClient GetWebClient()
        {
            return new WebClient { Proxy = Proxy.GetWebProxy() };
        }

        /// <summary>
        /// Проверка соединения с сервером LanleTro
        /// </summary>
        /// <param name="attempts">Количество попыток</param>
        /// <param name="delayMs">Пауза между попытками, мс</param>
        /// <returns>True - если сервер ответил</returns>
        public static async Task<bool> HasAllConnectionAsync(int attempts, int delayMs)
        {
            for (var i = 0; i < attempts; i++)
            {
                if (i > 0)
                    await Task.Delay(delayMs).ConfigureAwait(false);
                try
                {
                    using (var apiClient = ApiClient.CreateClient())
                    {
                        await apiClient.GetServerDate().ConfigureAwait(false);
                        return true;
                    }
                }
                catch (Exception)
                {
                    // следующая попытка
                }
            }

            return false;
        }
    }
}

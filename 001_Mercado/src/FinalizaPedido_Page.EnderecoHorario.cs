/*
 * Runs the address and schedule step of order checkout and fills the order summary tab.
 * Manager_RetirarOrEntrega sets the section titles, and GetUltimoEnderecoCadatrado then starts one
 * of two request chains. Store pickup loads the branch address and the pickup date and time.
 * Delivery first asks whether the store limits delivery by distance, then loads the user's main
 * address, then the delivery slots, and validates the distance when the store requires it. Every
 * request goes through the shared http object: create a client, start an async call, attach a
 * completion handler, which posts its UI work to the main thread and usually closes the loading
 * dialog. SetResumo later picks Entregar or Retirar from finalizaPedidoModel to fill the totals
 * and summary labels.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class FinalizaPedido_Page : ContentPage
    {
        #region METODOS
        /// <summary>
        /// Entry point for the address/time step. When offline it only shows an alert and starts no
        /// loading dialog. When online it sets the titles for pickup or delivery, and both branches
        /// hand off to GetUltimoEnderecoCadatrado, which branches again on the same flag.
        /// </summary>
        private void Manager_RetirarOrEntrega()
        {
            if (CrossConnectivity.Current.IsConnected) 
            {
                // The new-address grid is shown only for delivery, because pickup uses the branch
                // address from the server.
                NovoEnderecos_Grid.IsVisible = !isRetiradaLojaFromFinalizaPedido;

                if (isRetiradaLojaFromFinalizaPedido)
                {
                    EnderecoSelect_Titulo_label.Text = "ENDEREÇO DE RETIRADA";                   
                    HorarioSelect_Titulo_label.Text = "AGENDAMENTO DA RETIRADA";

                    GetUltimoEnderecoCadatrado();
                }
                else
                {
                    EnderecoSelect_Titulo_label.Text = "ENDEREÇO DE ENTREGA";
                    HorarioSelect_Titulo_label.Text = "SELECIONE UM HORÁRIO DE ENTREGA";

                    GetUltimoEnderecoCadatrado();
                }
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");      
        }
        #endregion

        #region PRENCHER DIA VIEW
        /// <summary>
        /// Opens the loading dialog here; the completion handlers of the requests started below
        /// close it with DialogProgress(false).
        /// </summary>
        private void GetUltimoEnderecoCadatrado()
        {
            if (isRetiradaLojaFromFinalizaPedido)
            {
                DialogProgress(true);

                // For pickup, the fixed date/time panel replaces the list of selectable delivery
                // slots.
                Horarios_StackLayout.IsVisible = false;
                HoraDataEmpresa_StackLayout.IsVisible = true;

                // Two independent requests are started back to back, and each completion handler
                // closes the loading dialog on its own.
                RecuperaEnderecoPrincipalFilialEmpresa_Server();
                RecuperaDadosDataHora_RetirarEmpresa_Server();
            }
            else
            {
                // Clears any slot chosen earlier, such as the one built for pickup, so a stale
                // slot cannot carry into the delivery flow before new slots arrive.
                horarioSelecionado = null;

                DialogProgress(true);

                Horarios_StackLayout.IsVisible = true;
                HoraDataEmpresa_StackLayout.IsVisible = false;

                // Delivery starts with the distance-limit check. Its completion loads the user's
                // main address, and that completion loads the slots, so the three requests run in
                // sequence.
                VerificaLojaLimeteEntregaPorDistancia();
            }
        }
        #endregion

        #region RETIRADA DE COMPRA EM LOJA
        /// <summary>
        /// Asks for confirmation before switching to pickup. "Sim" loads the branch address and
        /// pickup time exactly as the pickup branch of GetUltimoEnderecoCadatrado does. "Não" only
        /// restores the slot list panel. Neither answer changes isRetiradaLojaFromFinalizaPedido.
        /// </summary>
        private async void OnAlertYesNoClicked() 
        {
            string menssagem = "Confirma retirar sua compra em loja? " +
                "\n\nSua compra estará disponível para retirada após 3 horas da confirmação do pedido." +
                "Você receberá um e - mail confirmando quando a mesma estiver disponível." +
                "\n\nEm caso de o horário de retirada ultrapassar o horário de fechamento, você poderá retirar sua compra no dia seguinte. " +
                "\n\nSua compra ficará disponível para retirada até 24 horas após a confirmação da disponibilidade. " +
                "Após esse prazo será necessário realizar outro pedido.";

            // DisplayAlert with two buttons returns true when the accept button ("Sim") is
            // pressed.
            if (await DisplayAlert("Retirar em loja", menssagem, "Sim", "Não")) 
            {
                DialogProgress(true);

                Horarios_StackLayout.IsVisible = false;
                HoraDataEmpresa_StackLayout.IsVisible = true;

                RecuperaEnderecoPrincipalFilialEmpresa_Server();
                RecuperaDadosDataHora_RetirarEmpresa_Server();
            }
            else
            {
                Horarios_StackLayout.IsVisible = true;
                HoraDataEmpresa_StackLayout.IsVisible = false;
            }
        }
        #endregion

        #region ESCOLHER DIA
        /// <summary>
        /// Moves the chosen date one day back; the same picker date is read by
        /// GetDataTimeSelecionada and by the slot text built on tap.
        /// </summary>
        private void DataDiaAnterior_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            DataAgendamento_DatePicker.Date = DataAgendamento_DatePicker.Date.AddDays(-1);            
        }

        /// <summary>
        /// Moves the chosen date one day forward.
        /// </summary>
        private void DataDiaProximo_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            DataAgendamento_DatePicker.Date = DataAgendamento_DatePicker.Date.AddDays(1);
        }

        /// <summary>
        /// Same one-day step as the tap gesture above, wired to a button instead.
        /// </summary>
        private void DataDiaProximo_Button_Clicked(object sender, EventArgs e)
        {
            DataAgendamento_DatePicker.Date = DataAgendamento_DatePicker.Date.AddDays(1);
        }
        #endregion

        #region ESCOLHER HORARIO
        /// <summary>
        /// Makes the tapped item the current slot and rewrites its text to include the picker date,
        /// e.g. FaixaHoraInicial "8" and FaixaHoraFinal "10" give "&lt;short date&gt; - 8h às 10h".
        /// The short date follows the device culture. The object is the same one held in
        /// ItemsSource, so its earlier "Das 8 às 10" text is replaced.
        /// </summary>
        private void Horarios_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {           
            horarioSelecionado = e.Item as EntidadeHorarioEntrega;
            if (horarioSelecionado != null)
                horarioSelecionado.TextoHorario = string.Format("{0} - {1}h às {2}h", DataAgendamento_DatePicker.Date.ToShortDateString(), horarioSelecionado.FaixaHoraInicial, horarioSelecionado.FaixaHoraFinal);
            else
                DisplayAlert("Atenção", "Não foi possível recuperar a data selecionada. \n\nTroque a data e tente novamente.", "Ok");
        }
        #endregion

        #region VERIFICA DATA HOJE OU AMANHA
        /// <summary>
        /// Compares only the date parts against the device clock: today gives "Hoje", today plus
        /// one day gives "Amanhã", and any other date gives its culture short-date string.
        /// </summary>
        private string ValidaDataHojeAmanhaDemais()
        {
            if (DataAgendamento_DatePicker.Date == DateTime.Now.Date)
            {
                //HOJE
                return "Hoje";
            }
            else if (DataAgendamento_DatePicker.Date == DateTime.Now.Date.AddDays(1))
            {
                //AMANHÃ
                return "Amanhã";
            }
            else
            {
                //OUTROS DIAS
                return this.DataAgendamento_DatePicker.Date.ToShortDateString();
            }
        }
        #endregion

        #region ADRESS FORM ACTION                
        /// <summary>
        /// Placeholder texts shown when the server returns no main address for the user.
        /// </summary>
        private void SetNotEnderecoLayout() 
        {
            LogradouroNumero_label.Text = "Nem um endereço cadastrado";
            BairroCidadeEstado_label.Text = "Clique no icone (+) para adicionar um novo endereço";
        }

        /// <summary>
        /// Expects enderecoSelecionado to be set already. For delivery it also requests the
        /// delivery fee for that address, which Entregar later reads through entidadeTaxaEntrega.
        /// </summary>
        private void SetEnderecoLayout()
        {
            LogradouroNumero_label.Text = enderecoSelecionado.LogradouroNumero;
            BairroCidadeEstado_label.Text = enderecoSelecionado.BairroCidadeEstado;
            if (!isRetiradaLojaFromFinalizaPedido)
                RecuperarTaxaEntrega_Web();
        }
        #endregion

        #region RECUPERAR ENDEREÇO PRINCIPAL DO USUARIO
        /// <summary>
        /// Posts the user ID to Enderecos.svc/getPrincipal. Any exception while building or
        /// starting the call closes the loading dialog and shows an alert, and so does being
        /// offline.
        /// </summary>
        private void RecuperaEnderecoPrincipal_Usuario_Server()
        {
            if (CrossConnectivity.Current.IsConnected) 
            {
                try
                {
                    string url = http.GetUrl("Enderecos.svc/getPrincipal");
                    string data = JsonManager.PostSerialize("codUsuario", StorageUsuario.UserID, typeof(int));

                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(url), "POST", data);

                    // The completion handler is attached to the proxy that CreateWebClientPOST set
                    // up for this call.
                    http.proxy.UploadStringCompleted += RecuperaEnderecoPrincipal_Usuario_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível recuperar seu endereço principal.", "Ok");
                }
            }
            else
            {
                DialogProgress(false);
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// The extra thread does nothing but post the work to the main thread, so every UI change
        /// below happens on the UI thread. Reading e.Result throws when the request failed, and
        /// that lands in the catch as an alert.
        /// </summary>
        private void RecuperaEnderecoPrincipal_Usuario_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {         
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread
                (() => 
                {
                    try
                    {                 
                        var enderecos = JsonManager.DeserializeObject<EntidadeEnderecoResumido>(e.Result, "result") as EntidadeEnderecoResumido;
                        if (enderecos != null)
                        {
                            // Order matters here: the address is converted and shown first (which
                            // also requests the fee), then the slots for its EnderecoId are
                            // requested. Only when the store limits delivery by distance is the
                            // address checked, with the company code filled in before it is
                            // posted.
                            enderecoSelecionado = CastEntidadeEnderecoResumidoToEntidadeEndereco(enderecos);
                            SetEnderecoLayout();
                            RecuperaHorarios_Server(enderecoSelecionado.EnderecoId);
                            if (IsLimeteDistanciaEntrega)
                            {
                                enderecos.CodEmpresa = StorageEmpresa.IdEmpresa;
                                ValidaEnderecoPorDistancia(enderecos);
                            }
                        }
                        else
                        {
                            SetNotEnderecoLayout();                                                   
                        }
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar seu endereço principal.", "Ok");
                    }
                    // Runs on both the success and failure paths. The slot and distance requests
                    // started above reopen or close the dialog themselves later.
                    DialogProgress(false);

                })
            ;}).Start();
        }
        #endregion

        #region RECUPERAR DADOS EMPRESA RETIRAR LOJA
        /// <summary>
        /// Posts the branch code to Empresa.svc/getEnderecoFilial to get the store address shown
        /// for pickup.
        /// </summary>
        private void RecuperaEnderecoPrincipalFilialEmpresa_Server()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    string url = http.GetUrl("Empresa.svc/getEnderecoFilial");
                    string data = JsonManager.PostSerialize("codFilial", StorageEmpresa.IdFilial, typeof(int));

                    // The URL is built with the current http instance, and a fresh BaseServer then
                    // replaces it. This call and every later use of http, including the pickup
                    // time request, go through the new instance.
                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(url), "POST", data);

                    http.proxy.UploadStringCompleted += RecuperaEnderecoPrincipalFilialEmpresa_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível carregar o endereço da empresa.", "Ok");
                }
            }
        }

        /// <summary>
        /// Maps the server's short address inline with the same field mapping as
        /// CastEntidadeEnderecoResumidoToEntidadeEndereco. SetEnderecoLayout then skips the
        /// delivery fee while the pickup flag is set.
        /// </summary>
        private void RecuperaEnderecoPrincipalFilialEmpresa_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread
                (() => 
                {
                    try
                    {                         
                        var enderecos = JsonManager.DeserializeObject<EntidadeEnderecoResumido>(e.Result, "result") as EntidadeEnderecoResumido;
                        if (enderecos != null)
                        {
                            this.enderecoSelecionado = new EntidadeEndereco
                            {
                                EnderecoId = enderecos.CodEndereco,
                                CEP = enderecos.Cep,
                                Logradouro = enderecos.Logradouro,
                                Bairro = enderecos.Bairro,
                                Cidade = enderecos.Cidade,
                                Estado = enderecos.NomeEstado,
                                LogradouroNumero = enderecos.LogradouroNumero,
                                BairroCidadeEstado = enderecos.BairroCidadeEstado
                            };

                            SetEnderecoLayout();                        
                        }
                        else                       
                            DisplayAlert("Atenção", "Não foi possível recuperar o endereço da empresa.", "Ok");
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar o endereço da empresa.", "Ok");
                    }
                    DialogProgress(false);

                    })
                ;}).Start();
        }

        /// <summary>
        /// Requests the pickup date/time for the branch with a GET query. The request itself is
        /// built and started on the main thread through the same thread-then-post pattern used by
        /// the handlers.
        /// </summary>
        private void RecuperaDadosDataHora_RetirarEmpresa_Server()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread
                    (() =>  
                    {
                        try
                        {
                            string url = http.GetUrl("Pedidos.svc/getHorarioRetirada?codFilial=" + StorageEmpresa.IdFilial.ToString());

                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(url));

                            http.proxy.DownloadStringCompleted += RecuperaDadosDataHora_DownloadStringCompleted;
                        }
                        catch (Exception ex)
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar o horário de retirada.", "Ok");
                        }
                    })
                    ;}).Start();
            }
        }

        /// <summary>
        /// Turns the server's pickup DateTime into both the summary text and a synthetic slot, so
        /// the later steps have a horarioSelecionado in pickup mode too. Example: tomorrow at 14:30
        /// gives data "Amanhã", FaixaHoraInicial "14" and the text "Amanhã a partir das 14:30h".
        /// </summary>
        private void RecuperaDadosDataHora_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() => 
            {
                Device.BeginInvokeOnMainThread
                (() => 
                {
                    try
                    {
                        this.dataHoraRetirada = (DateTime)JsonManager.DeserializeObject<DateTime>(e.Result, "result");

                        // In a custom .NET format "/" is replaced by the culture's date separator,
                        // so the default text is day, month and four-digit year. It is overwritten
                        // just below for today and tomorrow.
                        string data = string.Format("{0:dd/MM/yyyy}", this.dataHoraRetirada.Date);
                        // The two checks cannot both match, so at most one of them overrides the
                        // date text.
                        if (this.dataHoraRetirada.Date == DateTime.Now.Date)
                            data = "Hoje";
                        if (this.dataHoraRetirada.Date == DateTime.Now.Date.AddDays(1))
                            data = "Amanhã";

                        //STRING HORÁRIO
                        horarioSelecionado = new EntidadeHorarioEntrega
                        {
                            FaixaHoraInicial = dataHoraRetirada.Hour.ToString(),
                            DataSelecionada = this.dataHoraRetirada.Date,
                            TextoHorario = string.Format("{0} a partir das {1}h", data, this.dataHoraRetirada.ToString("H:mm"))
                        };
                        // "H:mm" gives a 24-hour clock without a leading zero on the hour, e.g.
                        // 9:05.
                        this.InfoDataHora_RetiradaEmpresa_label.Text = string.Format("Sua compra estará disponível para retirada {0} a partir das {1}h", data, this.dataHoraRetirada.ToString("H:mm"));

                    }
                    catch (Exception ex)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar as informações para retirada em loja.", "Ok");
                    }
                    DialogProgress(false);

                })
            ;}).Start();
        }
        #endregion

        #region RECUPERAR HORÁRIOS ENTREGA
        /// <summary>
        /// Combines the picker's date with the current clock time. Example: picker date D and
        /// current time 15:42:07 give D at 15:42:07.
        /// </summary>
        private DateTime GetDataTimeSelecionada()
        {
            return new DateTime(DataAgendamento_DatePicker.Date.Year, DataAgendamento_DatePicker.Date.Month, 
                                DataAgendamento_DatePicker.Date.Day, DateTime.Now.Hour, 
                                DateTime.Now.Minute, DateTime.Now.Second);
        }
        /// <summary>
        /// Builds the request body for getHorariosEntrega. Int32.Parse throws FormatException when
        /// StorageUsuario.UserID is not numeric, and the caller's try/catch turns that into its
        /// "HORÁRIOS" alert.
        /// </summary>
        private DCHorariosEntrega GetDCHorariosEntrega(int CodEnderecoSelecionado)
        {
            return new DCHorariosEntrega
            {
                IdEmpresa = StorageEmpresa.IdEmpresa,
                CodFilial = StorageEmpresa.IdFilial,
                CodCliente = Int32.Parse(StorageUsuario.UserID),
                CodEndereco = CodEnderecoSelecionado,
                DifFuso = Storage.Difuso,
                DataSelecionada = GetDataTimeSelecionada()
            };
        }

        /// <summary>
        /// Posts the slot request for the given address; failures and the offline case close the
        /// loading dialog and show an alert.
        /// </summary>
        private void RecuperaHorarios_Server(int CodEnderecoSelecionado)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    string url = http.GetUrl("Pedidos.svc/getHorariosEntrega");
                    string data = JsonManager.PostSerialize("dcHorarios", GetDCHorariosEntrega(CodEnderecoSelecionado), typeof(DCHorariosEntrega));

                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(url), "POST", data);

                    http.proxy.UploadStringCompleted += RecuperaHorarios_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível carregar os HORÁRIOS.  \n\nErro \nNa chamada ao servidor.", "Ok");
                }
            }
            else
            {
                DialogProgress(false);
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Rebuilds the slot list in a fixed order: forget the highlighted cell, switch between the
        /// empty message and the list, format the texts, clear the old list, bind the new one, then
        /// preselect the first slot. An empty list shows the message and leaves horarioSelecionado
        /// null; a null result shows an alert instead.
        /// </summary>
        private void RecuperaHorarios_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread
                (() => 
                {
                    try
                    {
                        var horarios = JsonManager.DeserializeObject<List<EntidadeHorarioEntrega>>(e.Result, "result") as List<EntidadeHorarioEntrega>;
                        if (horarios != null)
                        {
                            // Forgetting the cell keeps Horario_ViewCell_Tapped from restyling a
                            // cell that belonged to the previous list.
                            Horario_viewCell = null;

                            if (horarios.Count == 0)
                                SetLayoutSemHorariosEntrega();
                            else                            
                                SetLayoutHorariosEntrega();

                            AjustaEntidadeHorarioEntregaToListView(horarios);

                            // LimpaListaHorariosEntrega also sets horarioSelecionado to null, so
                            // after a reload the preselection below is the only slot chosen until
                            // the user taps one.
                            LimpaListaHorariosEntrega();
                            SetHorariosInListView(horarios);
                            if (horarios.Count > 0) 
                            { 
                                // The preselected slot keeps its "Das X às Y" text without a date,
                                // because only a tap adds the date to the text.
                                horarioSelecionado = horarios[0];
                                Horarios_ListView.SelectedItem = horarioSelecionado;
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar os HORÁRIOS. \n\nErro retorno de evento\n Objeto nulo.", "Ok");
                        }
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar os HORÁRIOS.", "Ok");
                    }
                    DialogProgress(false);

                })
            ;}).Start();
        }

        /// <summary>
        /// Binding the list as ItemsSource means the ListView shows these same objects, so changes
        /// to their TextoHorario later are made on the listed items.
        /// </summary>
        private void SetHorariosInListView(List<EntidadeHorarioEntrega> horarios)
        {
            Horarios_ListView.ItemsSource = horarios;
        }

        /// <summary>
        /// Shown when the server returns zero slots for the chosen date and address.
        /// </summary>
        private void SetLayoutSemHorariosEntrega()
        {
            Lista_Grid.IsVisible = false;
            Mensagem_SemHorarios_Grid.IsVisible = true;
        }

        private void SetLayoutHorariosEntrega()
        {
            Mensagem_SemHorarios_Grid.IsVisible = false;
            Lista_Grid.IsVisible = true;
        }

        /// <summary>
        /// Resets both the chosen slot and the bound list; callers that need a selection must set
        /// it again afterwards.
        /// </summary>
        private void LimpaListaHorariosEntrega()
        {
            horarioSelecionado = null;
            Horarios_ListView.ItemsSource = null;
        }

        /// <summary>
        /// Formats each slot from its hour range, e.g. FaixaHoraInicial "8" and FaixaHoraFinal "12"
        /// give "Das 8 às 12". The objects are changed in place.
        /// </summary>
        private void AjustaEntidadeHorarioEntregaToListView(List<EntidadeHorarioEntrega> horarios)
        {
            if (horarios.Count > 0) 
            {
                foreach (EntidadeHorarioEntrega horario in horarios)                
                            horario.TextoHorario = string.Format("Das {0} às {1}", horario.FaixaHoraInicial, horario.FaixaHoraFinal);                
            }      
        }
        #endregion

        #region CAST ENTIDADE
        /// <summary>
        /// Copies the shared fields field by field, with NomeEstado going to Estado; other
        /// EntidadeEndereco members keep their defaults. The input must not be null, and the only
        /// caller here checks for that first.
        /// </summary>
        private EntidadeEndereco CastEntidadeEnderecoResumidoToEntidadeEndereco(EntidadeEnderecoResumido enderecoPrincipal)
        {
            var endereco = new EntidadeEndereco();
            endereco.EnderecoId = enderecoPrincipal.CodEndereco;
            endereco.CEP = enderecoPrincipal.Cep;
            endereco.Logradouro = enderecoPrincipal.Logradouro;
            endereco.Bairro = enderecoPrincipal.Bairro;
            endereco.Cidade = enderecoPrincipal.Cidade;
            endereco.Estado = enderecoPrincipal.NomeEstado;
            endereco.LogradouroNumero = enderecoPrincipal.LogradouroNumero;
            endereco.BairroCidadeEstado = enderecoPrincipal.BairroCidadeEstado;
            
            return endereco;
        }

        #endregion

        #region VERIFICA SE LOJA VALIDA ENTREGAR POR DISTANCIA        
        /// <summary>
        /// Asks whether the store limits delivery by distance. The flag is reset to false first, so
        /// a previous answer does not leak into this delivery flow. Exceptions while starting the
        /// request are caught and ignored.
        /// </summary>
        private void VerificaLojaLimeteEntregaPorDistancia()
        {
            if (CrossConnectivity.Current.IsConnected) 
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread
                    (() => 
                    {
                        try
                        {
                            IsLimeteDistanciaEntrega = false;

                            string url = http.GetUrl("Enderecos.svc/isLimiteDistanciEntrega?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());

                            http.CreateWebClientGET();                                
                            http.proxy.DownloadStringAsync(new Uri(url));
                                                
                            http.proxy.DownloadStringCompleted += this.VerificaLojaLimeteEntregaPorDistancia_DownloadStringCompleted;
                            
                        }
                        catch (Exception ex)
                        {
                        }
                    })
                    ;}){ IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Sets the flag to false before parsing so that a failed parse leaves it off. Example: a
        /// server result of true sets it, and the user-address handler then runs the distance
        /// validation. On success it continues the chain by loading the user's main address; on
        /// failure it closes the dialog and shows an alert.
        /// </summary>
        private void VerificaLojaLimeteEntregaPorDistancia_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsLimeteDistanciaEntrega = false;
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread
                (() =>
                {
                    try
                    {
                        IsLimeteDistanciaEntrega = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
                        RecuperaEnderecoPrincipal_Usuario_Server();
                    }
                    catch (Exception ex)
                    {
                        DialogProgress(false);
                        DisplayAlert("Atenção", "Não foi possível recuperar seu endereço principal.", "Ok");
                    }
                })
            ;}){ IsBackground = true }.Start();
        }

        /// <summary>
        /// Posts the user's short address, with CodEmpresa already filled in by the caller, to
        /// check whether it lies within the store's delivery distance. It reopens the loading
        /// dialog for the duration of the call.
        /// </summary>
        private void ValidaEnderecoPorDistancia(EntidadeEnderecoResumido endereco)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                this.DialogProgress(true);

                try
                {
                    string url = http.GetUrl("Enderecos.svc/isValidaDistanciEntregaEndereco");
                    string data = JsonManager.PostSerialize("enderecoCliente", endereco, typeof(EntidadeEnderecoResumido));


                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(url), "POST", data);

                    http.proxy.UploadStringCompleted += this.ValidaEnderecoPorDistancia_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    this.DialogProgress(false);
                    this.DisplayAlert("Atenção", "Não foi possível realizar a validação por distância.", "Ok");
                }
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
        }

        /// <summary>
        /// Unlike the other handlers, this one does no work through Device.BeginInvokeOnMainThread.
        /// The permission flag starts as false and becomes true only if the server result parses as
        /// true. Parse errors are ignored without an alert, and the handler only stores the flag
        /// and closes the dialog.
        /// </summary>
        private void ValidaEnderecoPorDistancia_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsEnderecoPorDistaciaPermitido = false;

            try
            {
                IsEnderecoPorDistaciaPermitido = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
            }
            catch (Exception ex)
            {
            }

            this.DialogProgress(false);
        }

        #endregion

        #region AJUSTE SELECTORES CELL
        /// <summary>
        /// Keeps a single highlighted slot cell. The previous cell and the label stored in
        /// NomeHorario go back to white, gray, normal weight and size 12. The tapped cell gets the
        /// stylesheet background and a bold white label of size 13.
        /// </summary>
        private void Horario_ViewCell_Tapped(object sender, EventArgs e)
        {
            if (Horario_viewCell != null)            
            {
                Horario_viewCell.View.BackgroundColor = Color.White;
                NomeHorario.FontAttributes = FontAttributes.None;
                NomeHorario.TextColor = Color.Gray;
                NomeHorario.FontSize = 12;
            }
            Horario_viewCell = null;
            Horario_viewCell = (ViewCell)sender;
            Horario_viewCell.View.BackgroundColor = Stylesheet.DefaultBackgroundColor;
                                   
            // The label of the newly highlighted cell is kept in NomeHorario so the next tap can
            // restore its style.
            this.NomeHorario = Horario_viewCell.FindByName<Label>("NomeHorario");
            NomeHorario.FontAttributes = FontAttributes.Bold;
            NomeHorario.TextColor = Color.White;
            NomeHorario.FontSize = 13;
        }

        /// <summary>
        /// Same single-highlight pattern for address cells, without a font size change. The two
        /// labels of the tapped cell are stored so the next tap can set them back to gray.
        /// </summary>
        private void Endereco_ViewCell_Tapped(object sender, EventArgs e)
        {
            if (Endereco_viewCell != null)
            {
                Endereco_viewCell.View.BackgroundColor = Color.White;                
                NomeEndereco.TextColor = Color.Gray;
                NomeBairro.TextColor = Color.Gray;
            }

            Endereco_viewCell = (ViewCell)sender;
            Endereco_viewCell.View.BackgroundColor = Stylesheet.DefaultBackgroundColor;

            this.NomeEndereco = Endereco_viewCell.FindByName<Label>("LogradouroNumero_Label");
            this.NomeBairro = Endereco_viewCell.FindByName<Label>("BairroCidadeEstado_Label");

            NomeEndereco.TextColor = Color.White;
            NomeBairro.TextColor = Color.White;
        }
        #endregion

        #region RESUMO

        /// <summary>
        /// TotalCompra is the cart's product total and TotalGeral is that total plus the delivery
        /// fee or pickup fee, both set in Entregar/Retirar.
        /// </summary>
        private decimal TotalCompra { get; set; }
        private decimal TotalGeral { get; set; }
        private decimal DescontoVoucher { get; set; }

        /// <summary>
        /// Called when the summary tab is shown. It first calls MensagemCasoFalteProdutoDoPedido
        /// when no missing-product choice is selected. Then, on the main thread, it resets the
        /// summary controls and fills them by finalizaPedidoModel.isRetiraLoja, which is a
        /// different flag from isRetiradaLojaFromFinalizaPedido used in the address step.
        /// </summary>
        private void SetResumo()
        {
            if (!IsMensagemCasoFalteProdutoDoPedidoSelecionada())
                MensagemCasoFalteProdutoDoPedido();

            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread
                (() =>
                {                  
                    this.DialogProgress(true);

                    AjusteInicialControlesAbaResumo();

                    if (finalizaPedidoModel.isRetiraLoja)                    
                        Retirar();                    
                    else
                        Entregar();
                })
            ;}){ IsBackground = true }.Start();   
        }

        /// <summary>
        /// Hides the card panel and the online payment button and shows the order data, product
        /// list and next-tab button.
        /// </summary>
        private void AjusteInicialControlesAbaResumo()
        {
            PainelCartao_Grid.IsVisible = false;
            RealizarPagamentoOnline_Button.IsVisible = false;
            Resumo_DadosPedido_Grid.IsVisible = true;
            ListaProdutos_Grid.IsVisible = true;
            NextAba_Button.IsVisible = true;
        }

        /// <summary>
        /// Fills the summary for delivery. Example: cart total 100.00 and fee 7.50 give TotalGeral
        /// 107.50, shown as "R$ 107.50" with the culture's "N" format (two decimals, group
        /// separators). Here SetResultadoVoucher runs before Total_label is written, while Retirar
        /// calls it afterwards.
        /// </summary>
        private void Entregar()
        {
            #region ATALHOS      
            this.TotalCompra = ManagerCarrinho.GetPrecoTotalProduto_Carrinho();
            this.TotalSuaCompra_Label.Text = "R$ " + this.TotalCompra.ToString("N");
            this.TaxaEntrega_Text_Label.Text = "Taxa de entrega";

            SetResultadoVoucher();
            SetValorEconomiaClube();
            #endregion

            // Without a delivery fee object, the fee and total labels keep their previous text and
            // an alert is shown with the store name as title.
            if (entidadeTaxaEntrega != null)
            {
                this.TaxaEntrega_valor_Label.Text = "R$ " + this.entidadeTaxaEntrega.TaxaEntrega.ToString("N");

                this.TotalGeral = TotalCompra + this.entidadeTaxaEntrega.TaxaEntrega;
                this.Total_label.Text = "R$ " + this.TotalGeral.ToString("N");
            }
            else
                DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível realizar o calculo para a taxa de entrega", "Ok");
            

            this.Entrega_OU_Retirada_resumo_label.Text = "ENTREGA EM DOMICÍLIO";
            this.Endereco_Titulo_resumo_label.Text = "Endereço de entrega";
            // Expects finalizaPedidoModel.endereco and horarioEntrega to have been filled by the
            // earlier checkout steps.
            this.Endereco_RuaNumero_resumo_label.Text = finalizaPedidoModel.endereco.LogradouroNumero;
            this.Endereco_BairroComplemento_resumo_label.Text = this.finalizaPedidoModel.endereco.BairroCidadeEstado;
            this.Horario_Titulo_resumo_label.Text = "Horário de entrega";
            this.Horario_resumo_label.Text = this.finalizaPedidoModel.horarioEntrega.TextoHorario;

            SetFormaPagamento_Label();
            SetCpfNaNota_Label(this.finalizaPedidoModel.isCpfNota);
            GerenciaTrocoDinheiro_Label();

            AjustaLayoutTroco();

            this.DialogProgress(false);
        }

        /// <summary>
        /// Fills the summary for pickup, using the pickup fee from
        /// CarrinhoCompras_Page.TaxaConvenienciaRetirada. Example: cart 100.00 and fee 2.00 give
        /// TotalGeral 102.00.
        /// </summary>
        private void Retirar()
        {
            #region ATALHOS
            this.TotalCompra = ManagerCarrinho.GetPrecoTotalProduto_Carrinho();
            this.TotalSuaCompra_Label.Text = "R$ " + this.TotalCompra.ToString("N");
            this.TaxaEntrega_Text_Label.Text = "Taxa de retirada";
            this.TaxaEntrega_valor_Label.Text = "R$ " + (CarrinhoCompras_Page.TaxaConvenienciaRetirada).ToString("N");

            SetValorEconomiaClube();

            this.TotalGeral = TotalCompra + CarrinhoCompras_Page.TaxaConvenienciaRetirada;
            this.Total_label.Text = "R$ " + this.TotalGeral.ToString("N");

            SetResultadoVoucher();
            #endregion

            this.Entrega_OU_Retirada_resumo_label.Text = "RETIRADA NA LOJA";
            this.Endereco_Titulo_resumo_label.Text = "Endereço de retirada";
            this.Endereco_RuaNumero_resumo_label.Text = finalizaPedidoModel.endereco.LogradouroNumero;
            this.Endereco_BairroComplemento_resumo_label.Text = this.finalizaPedidoModel.endereco.BairroCidadeEstado;
            this.Horario_Titulo_resumo_label.Text = "Horário de retirada";
            this.Horario_resumo_label.Text = this.finalizaPedidoModel.horarioEntrega.TextoHorario;

            SetFormaPagamento_Label();
            SetCpfNaNota_Label(this.finalizaPedidoModel.isCpfNota);
            GerenciaTrocoDinheiro_Label();

            AjustaLayoutTroco();

            this.DialogProgress(false);
        }

        /// <summary>
        /// Shows "Sim" when the customer asked for the CPF on the invoice, otherwise "Não".
        /// </summary>
        private void SetCpfNaNota_Label(bool valor)
        {
            this.CpfNota_resumo_label.Text = string.Format("{0}", valor ? "Sim" : "Não");
        }

        /// <summary>
        /// A payment chosen to pay on delivery or pickup takes precedence over an online payment.
        /// When neither is set, the label keeps its previous text.
        /// </summary>
        private void SetFormaPagamento_Label()
        {
            if (pagamentoSelecionadoNoLocal != null)            
                Pagamento_resumo_label.Text = this.finalizaPedidoModel.tipoPagamento.NomeFormaPagamento;            
            else if (pagamentoOnlineSelecionado != null) 
                Pagamento_resumo_label.Text = pagamentoOnlineSelecionado.Nome;
        }

        /// <summary>
        /// Only for payment on delivery or pickup. The change panel is visible only when the
        /// payment name is exactly "Dinheiro", an ordinal, case-sensitive match. The amount given
        /// and the change come from GetValorReceber and GetTroco.
        /// </summary>
        private void GerenciaTrocoDinheiro_Label()
        {
            if (pagamentoSelecionadoNoLocal != null)            
            {
                ValorReceberTroco_Resumo_Grid.IsVisible = this.finalizaPedidoModel.tipoPagamento.NomeFormaPagamento == "Dinheiro";

                ValorDinheiro_resumo_label.Text = "R$ " + this.GetValorReceber().ToString("N");
                Troco_resumo_label.Text = "R$ " + this.GetTroco().ToString("N");
            }
        }
        #endregion
    }
}

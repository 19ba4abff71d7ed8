/*
 * Turns guest counts and two stored preferences into barbecue quantities, written as text into the
 * shared static item list of Churrasqueiro_ListaItens_Page. The constructor fixes the head counts
 * and the two multipliers and computes the meat total. SetAll then runs every category, and each
 * category stores its raw amounts on properties and formats them into matching list entries.
 * Entries are matched by exact name, so a name with no entry is silently skipped. GetResultToShare
 * reads the same list back and emits only the ticked entries.
 */
using System.Linq;
using Mercado;
using Xamarin.Forms;

namespace Churrasqueiro
{
  public class Planejamento
  {
    public int Homens { get; set; }
    public int Mulheres { get; set; }
    public int Criancas { get; set; }
    public int TotalConvidados { get; set; }
    public int HomensQueBebe { get; set; }
    public int MulheresQueBebe { get; set; }
    public int HomensVegeratianos { get; set; }
    public int MulheresVegetarianas { get; set; }
    public int CriancasVegetarianas { get; set; }

    public double AmigosComemConst { get; set; }
    public double TempoEvento { get; set; }
    public double TotalCarne { get; set; }

    public double Cerveja { get; set; }
    public double Vodka { get; set; }
    public double Vinho { get; set; }
    public double Refrig { get; set; }
    public double Suco { get; set; }
    public double Agua { get; set; }

    public int PaoAlho { get; set; }
    public int PaoFrances { get; set; }
    public double QueijoCoalho { get; set; }
    public double ArrozCru { get; set; }
    public double MaioneseBatata { get; set; }
    public double Vinagrete { get; set; }
    public double Farofa { get; set; }

    public double Abacaxi { get; set; }
    public double Limao { get; set; }
    public int Tomate { get; set; }
    public int Cebola { get; set; }
    public int Pimentao { get; set; }
    public int Alface { get; set; }
    public double Mandioca { get; set; }

    public double Carvao { get; set; }
    public double Fosforo { get; set; }
    public double SalGrosso { get; set; }
    public double Gelo { get; set; }
    public double Acucar { get; set; }

    public int Copo { get; set; }
    public int Prato { get; set; }
    public int Talhere { get; set; }
    public int Guardanapo { get; set; }

    public double Sorvete { get; set; }
    public int Bombons { get; set; }
    public double Bolo { get; set; }

    public int Churrasqueira { get; set; }

    /// <summary>
    /// The multipliers must be set before CalculaTotalCarne, because the meat formula uses both of
    /// them.
    /// </summary>
    public Planejamento(int H, int M, int C, int HB, int MB, int HV, int MV, int CV)
    {
      Homens = H; Mulheres = M; Criancas = C;
      TotalConvidados = H + M + C;

      HomensQueBebe = HB; MulheresQueBebe = MB;
      HomensVegeratianos = HV; MulheresVegetarianas = MV;
      CriancasVegetarianas = CV;

      //base to comida
      AmigosComemConst = GetValueBaseToComida();
      TempoEvento = GetValueBaseToTempo();
      CalculaTotalCarne();
    }

    /// <summary>
    /// Bebidas must run before Essenciais, because the sugar amount reads Vodka. Calling SetAll
    /// again overwrites every matched entry's Value.
    /// </summary>
    public void SetAll()
    {
      Carnes();
      Bebidas();
      Acompanhamentos();
      FrutasLegumes();
      Essenciais();
      Descartaveis();
      Sobremesa();
      Outros();
    }

    private void CalculaTotalCarne()
    {
      //carne 
      var HomensCarnesGramas = StorageChurrasqueiro.Churrasco_HomemGramasCarne;
      var MulheresCarnesGramas = StorageChurrasqueiro.Churrasco_MulherGramasCarne;
      var CriancasCarnesGramas = StorageChurrasqueiro.Churrasco_CriancaGramasCarne;



      // Grams per person come from storage, and vegetarians are subtracted per group. The sum is
      // divided by 1000 to give kg, then scaled by the duration factor. Example: 10 men with 2
      // vegetarians at a stored 400 g, eating factor 1 and duration factor 1.3, give
      // 8×400/1000×1.3 = 4.16 kg.
      TotalCarne = ((Homens - HomensVegeratianos) * (HomensCarnesGramas * AmigosComemConst) +
        (Mulheres - MulheresVegetarianas) * (MulheresCarnesGramas * AmigosComemConst) +
        (Criancas - CriancasVegetarianas) * (CriancasCarnesGramas * AmigosComemConst)) / 1000 * TempoEvento;
    }

    private void Carnes()
    {
      var _carneModel = new CarneModel(this);
      var lista = _carneModel.GetCarnes();

      foreach (var carne in lista)
      {
        // Each meat amount is assumed to be in kg, so the formatted figure is shown in grams.
        AddValueItemChurrasco(carne.Nome, GetFormartKg(carne.Quantidade), "g");
      }
    }

    /// <summary>
    /// Kilograms (or litres) become grams (or millilitres), the unit every caller appends, shown
    /// without decimals. Example: 0.45 gives "450" and 2.5 gives "2.500", with the group
    /// separator following the current culture.
    /// </summary>
    private string GetFormartKg(double valor)
    {
      if (valor * 1000 < 1000)
        return (valor * 1000).ToString("F0");
      else
        return (valor * 1000).ToString("N0");
    }

    #region Bebidas
    private void Bebidas()
    {
      // Beer is cut to whole units after scaling. The other drinks stay in litres per person and
      // are shown in ml.
      Cerveja = (int)(((HomensQueBebe * StorageChurrasqueiro.Churrasco_HomemBebe) + (MulheresQueBebe * StorageChurrasqueiro.Churrasco_MulherBebe)) * TempoEvento);
      Vodka = (HomensQueBebe * .25 + MulheresQueBebe * .2) * TempoEvento;
      Vinho = (HomensQueBebe * .175 + MulheresQueBebe * .225) * TempoEvento;
      // Example: 4 men, 3 women and 2 children with duration factor 1 give 1.2+1.2+0.8 = 3.2 L,
      // shown as "3.200 ml" in a culture that uses a dot as the group separator.
      Refrig = (Homens * .3 + Mulheres * .4 + Criancas * .4) * TempoEvento;
      Suco = (Homens * .3 + Mulheres * .35 + Criancas * .3) * TempoEvento;
      Agua = (Homens * .2 + Mulheres * .25 + Criancas * .2) * TempoEvento;

      // The beer entry's name is taken from the page, so it must equal that entry's Nome for the
      // value to land.
      AddValueItemChurrasco(Churrasqueiro_ListaItens_Page.TipoCerveja, Cerveja.ToString(), "un");
      AddValueItemChurrasco("Vodka", GetFormartKg(Vodka), "ml");
      AddValueItemChurrasco("Vinho", GetFormartKg(Vinho), "ml");
      AddValueItemChurrasco("Refrigerante", GetFormartKg(Refrig), "ml");
      AddValueItemChurrasco("Suco", GetFormartKg(Suco), "ml");
      AddValueItemChurrasco("Água", GetFormartKg(Agua), "ml");
    }
    #endregion

    #region Acompanhamentos
    private void Acompanhamentos()
    {
      // Criancas / 2 is integer division, so 3 children count as 1. Garlic bread never drops below
      // 1, while French bread can be 0.
      PaoAlho = SetValueDefaltZero((int)((Homens + Mulheres + (Criancas / 2)) * 1.2 * AmigosComemConst * TempoEvento), 1);
      PaoFrances = (int)(TotalConvidados * (1.66 * AmigosComemConst) * TempoEvento);
      QueijoCoalho = (Homens * .2 + Mulheres * .2 + Criancas * .1) * AmigosComemConst * TempoEvento;
      ArrozCru = (Homens * .08 + Mulheres * .08 + Criancas * .05) * AmigosComemConst * TempoEvento;
      MaioneseBatata = (Homens * .2 + Mulheres * .2 + Criancas * .1) * AmigosComemConst * TempoEvento;
      Vinagrete = (Homens * .07 + Mulheres * .06 + Criancas * .025) * AmigosComemConst * TempoEvento;
      Farofa = (Homens * .07 + Mulheres * .07 + Criancas * .045) * AmigosComemConst * TempoEvento;

      AddValueItemChurrasco("Pão de alho", PaoAlho.ToString(), "un");
      AddValueItemChurrasco("Pão francês", PaoFrances.ToString(), "un");
      AddValueItemChurrasco("Queijo coalho", GetFormartKg(QueijoCoalho), "g");
      AddValueItemChurrasco("Arroz (Cru)", GetFormartKg(ArrozCru), "g");

      AddValueItemChurrasco("Maionese de batata", GetFormartKg(MaioneseBatata), "g");
      AddValueItemChurrasco("Vinagrete", GetFormartKg(Vinagrete), "g");
      AddValueItemChurrasco("Farofa", GetFormartKg(Farofa), "g");
    }
    #endregion

    #region Frutas e Legumes
    private void FrutasLegumes()
    {
      // These unit counts are truncated and then raised to at least 1. Abacaxi is stored as a
      // double but goes through the int helper.
      Abacaxi = SetValueDefaltZero((int)((double)TotalConvidados * AmigosComemConst / 10 * TempoEvento), 1);
      Limao = (Homens + Mulheres + (Criancas / 2)) * .045 * TempoEvento;
      Tomate = SetValueDefaltZero((int)((double)TotalConvidados * AmigosComemConst / 2 * TempoEvento), 1);
      Cebola = SetValueDefaltZero((int)((double)TotalConvidados * AmigosComemConst / 5 * TempoEvento), 1);
      // Bell peppers leave out children.
      Pimentao = SetValueDefaltZero((int)(((double)TotalConvidados - Criancas) * AmigosComemConst / 8 * TempoEvento), 1);
      // TotalConvidados / 5 divides integers before the multipliers are applied, so 9 guests count
      // as 1.
      Alface = SetValueDefaltZero((int)((TotalConvidados / 5) * AmigosComemConst * TempoEvento), 1);
      Mandioca = (Homens * .1 + Mulheres * .07 + Criancas * .03) * AmigosComemConst * TempoEvento;

      AddValueItemChurrasco("Abacaxi", Abacaxi.ToString(), "un");
      AddValueItemChurrasco("Limão", GetFormartKg(Limao), "g");
      AddValueItemChurrasco("Tomate", Tomate.ToString(), "un");
      AddValueItemChurrasco("Cebola", Cebola.ToString(), "un");
      AddValueItemChurrasco("Pimentão", Pimentao.ToString(), "un");
      AddValueItemChurrasco("Alface", Alface.ToString(), "un");
      AddValueItemChurrasco("Mandioca", GetFormartKg(Mandioca), "g");
    }
    #endregion

    #region Essenciais
    private void Essenciais()
    {
      // With fewer than 150 guests the quotient is 0 and one box is used. Otherwise the integer
      // quotient is used, so 320 guests give 2.
      Fosforo = GetValueToExpressionTrue(TotalConvidados / 150 == 0, TotalConvidados / 150, 1);
      // Charcoal and coarse salt scale the meat kilograms from the constructor.
      Carvao = TotalCarne * 1.2;
      SalGrosso = TotalCarne * .08;

      // Ice, in kg, counts drinkers plus all children. Non-drinking adults are not counted.
      Gelo = ((double)HomensQueBebe + (double)MulheresQueBebe + (double)Criancas) * TempoEvento;

      // When the Vodka entry is ticked, sugar is 10% of the vodka litres. Otherwise it is 0.02 kg
      // per guest, for example 0.2 kg for 10 guests.
      Acucar = GetValueToExpressionTrue(IsItemSelecionado("Vodka"), TotalConvidados * .02, Vodka / 1 * .1);

      AddValueItemChurrasco("Carvão", GetFormartKg(Carvao), "g");
      AddValueItemChurrasco("Fósforo (40un)", Fosforo.ToString(), "un");
      AddValueItemChurrasco("Sal grosso", GetFormartKg(SalGrosso), "g");
      AddValueItemChurrasco("Gelo Kg", GetFormartKg(Gelo), "g");
      AddValueItemChurrasco("Açúcar", GetFormartKg(Acucar), "g");
    }
    #endregion

    #region Descartaveis
    private void Descartaveis()
    {
      //Descartáveis
      Copo = (int)((double)TotalConvidados * 2.5 * TempoEvento);
      Prato = (int)((double)TotalConvidados * 2 * TempoEvento);
      Talhere = (int)((double)TotalConvidados * 1.75 * TempoEvento);
      Guardanapo = (int)((double)TotalConvidados * 15 * TempoEvento);

      AddValueItemChurrasco("Copos", Copo.ToString(), "un");
      AddValueItemChurrasco("Pratos", Prato.ToString(), "un");
      AddValueItemChurrasco("Talheres", Talhere.ToString(), "un");
      AddValueItemChurrasco("Guardanapos", Guardanapo.ToString(), "un");
    }
    #endregion

    #region Sobremesa
    private void Sobremesa()
    {
      // Dessert weights are in kg per person. Bombons count women and children double.
      Sorvete = (Homens * .12 + Mulheres * .18 + Criancas * .14) * AmigosComemConst * TempoEvento;
      Bombons = (int)((Homens + Mulheres * 2 + Criancas * 2) * AmigosComemConst * TempoEvento);
      Bolo = (Homens * .1 + Mulheres * .125 + Criancas * .1) * AmigosComemConst * TempoEvento;

      AddValueItemChurrasco("Sorvete", GetFormartKg(Sorvete), "g");
      AddValueItemChurrasco("Bombons", Bombons.ToString(), "un");
      AddValueItemChurrasco("Bolo", GetFormartKg(Bolo), "g");
    }
    #endregion

    #region Outros
    private void Outros()
    {
      // One grill per 50 guests, truncated. The property can stay 0, but the listed value is
      // raised to 1.
      Churrasqueira = (int)((double)TotalConvidados / 50);
      AddValueItemChurrasco("Churrasqueira", SetValueDefaltZero(Churrasqueira, 1).ToString(), "un");
    }
    #endregion

    /// <summary>
    /// Maps the stored appetite index to a multiplier: 0 gives 0.75, 1 gives 1 and 2 gives 1.35.
    /// Any other value falls back to 1.
    /// </summary>
    private double GetValueBaseToComida()
    {
      const int POUCO = 0;
      const int NORMAL = 1;
      const int MUITO = 2;

      var comidaIndex = StorageChurrasqueiro.Churrasco_AmigosComem;

      switch (comidaIndex)
      {
        case POUCO:
          return 0.75;
        case NORMAL:
          return 1;
        case MUITO:
          return 1.35;
        default:
          return 1;
      }
    }
    /// <summary>
    /// Maps the stored duration index 0–3 to factors of 1, 1.3, 2 and 3. Unknown indexes give 1.
    /// </summary>
    private double GetValueBaseToTempo()
    {
      const int UMA = 0;
      const int DUAS = 1;
      const int TRES = 2;
      const int QUATRO = 3;

      var tempoIndex = StorageChurrasqueiro.Churrasco_Tempo;

      switch (tempoIndex)
      {
        case UMA:
          return 1;
        case DUAS:
          return 1.3;
        case TRES:
          return 2;
        case QUATRO:
          return 3;
        default:
          return 1;
      }
    }
    /// <summary>
    /// Any result of zero or below is replaced by the given minimum.
    /// </summary>
    private int SetValueDefaltZero(int resultadoCalc, int valorDefault)
    {
      if (resultadoCalc <= 0)
        return valorDefault;
      else
        return resultadoCalc;
    }
    /// <summary>
    /// Returns the third argument when the condition holds and the second otherwise. Callers must
    /// pass the fallback second.
    /// </summary>
    private double GetValueToExpressionTrue(bool expression, double value, double valueDefault)
    {
      if (expression)
        return valueDefault;
      else
        return value;
    }
    /// <summary>
    /// Only the first entry with an exactly equal name is updated. A missing name changes nothing,
    /// and the text is stored as "value unit".
    /// </summary>
    private void AddValueItemChurrasco(string nome, string valor, string unidadeMedida)
    {
      var item = Churrasqueiro_ListaItens_Page.lista.FirstOrDefault(p => p.Nome == nome);
      if (item != null)
        item.Value = $"{valor} {unidadeMedida}";
    }
    /// <summary>
    /// An entry that is absent counts as not ticked.
    /// </summary>
    private bool IsItemSelecionado(string nome)
    {
      var item = Churrasqueiro_ListaItens_Page.lista.FirstOrDefault(p => p.Nome == nome);

      if (item == null)
        return false;

      return item.IsCheck;
    }
    public string GetResultToShare()
    {
      const string _home = "Home";
      const string _mulher = "Mulher";
      const string _crianca = "Criança";

      var result = "CHURRASQUEIRO\n\n";

      result += "Convidados\n";
      // The suffix turns "Home" into "Homens" or "Homem". A count of 0 uses the singular form.
      result += $"{_home}{(Homens > 1 ? "ns" : "m")}: {Homens}\n";
      result += $"{_mulher}{(Mulheres > 1 ? "es" : "")}: {Mulheres}\n";
      result += $"{_crianca}{(Criancas > 1 ? "s" : "")}: {Criancas}\n";

      result += "\nLISTA DE COMPRAS\n\n";

      // Values are whatever the last SetAll wrote. Unticked entries are left out.
      foreach (var item in Churrasqueiro_ListaItens_Page.lista)
      {
        if (item.IsCheck)
          result += $"{item.Nome}: {item.Value}\n";
      }

      return result;
    }
  }
}

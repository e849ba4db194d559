/*
 * Numeric definite integrals over four arguments: integrand, lower bound, upper bound and variable
 * name. Integrate, shared by the three registered variants, evaluates the bounds and makes sure
 * the variable name is registered, adding a temporary Variable when it is not. It then checks that
 * the integrand evaluates to a Value. If so, it hands the chosen algorithm a closure that sets the
 * variable to each sample point and recalculates the integrand. The algorithms are a fixed Simpson
 * rule and IntegrateAnalytic, which is driven by the two node tables at the end of the class. When
 * the bounds or the integrand stay symbolic, the call comes back as an unevaluated node with the
 * same name.
 */
namespace Mathematics
{
  using System;

  internal partial class Functions
  {
    #region IntegralDefinite

    public abstract class IntegralDefiniteBase : Function
    {
      /// <summary>
      /// IntegralFunctionMethod is the integrand as a function of the sample point.
      /// IntegralAlgorithmMethod integrates such a function from a to b, which lets each subclass
      /// pick its algorithm.
      /// </summary>
      protected delegate double IntegralFunctionMethod(double x);
      protected delegate double IntegralAlgorithmMethod(IntegralFunctionMethod function, double a, double b);

      public IntegralDefiniteBase(Calculator calculator, string name)
        : base(calculator, name, 4, true)
      {
      }

      protected Tree Integrate(Tree tree, IntegralAlgorithmMethod algorithmnMethod)
      {
        Tree argumentFunction = tree[0];
        Tree argument0 = this.Calculator.Calculate(tree[1]);
        Tree argument1 = this.Calculator.Calculate(tree[2]);
        Tree argumentVariable = tree[3];

        if (argument0.Term.Type == TermType.Value && argument1.Term.Type == TermType.Value)
        {
          bool addVariable;
          double minimum, maximum;

          IntegralFunctionMethod subFunction = null;
          {
            // If the name is not registered, a Variable starting at lower + 0.000001 is added for
            // the duration of the call. addVariable marks it for removal on both exits.
            Function variable = this.Calculator.Functions[argumentVariable.Term.Name];
            addVariable = variable == null;

            if (variable == null)
            {
              variable = new Variable(this.Calculator, argumentVariable.Term.Name, argument0.Term.Value + 0.000001);
              this.Calculator.Functions.Add(variable);
            }

            // A probe evaluation decides the path. Only an integrand that reduces to a number is
            // integrated; one that still holds other free symbols falls through to the symbolic
            // result.
            if (this.Calculator.Calculate(argumentFunction).Term.Type == TermType.Value)
            {
              minimum = argument0.Term.Value;
              maximum = argument1.Term.Value;

              // The closure changes the shared variable for each sample. This relies on the
              // calculator re-reading Value on every Calculate call. Its value is put back after.
              double? value = variable.Value;
              double result = algorithmnMethod(subFunction ?? (subFunction = (double x) =>
              {
                variable.Value = x;
                return this.Calculator.Calculate(argumentFunction).Term.Value;
              }), minimum, maximum);
              // Restoring the saved value gives a variable that existed before its earlier value
              // back; a temporary one is removed next.
              variable.Value = value;

              if (addVariable)
              {
                this.Calculator.Functions.Remove(variable);
              }

              this.Calculator.OutputDigitsCalculation = this.Calculator.OutputDigits2;
              return new Tree(result, tree.Term.Position);
            }
            else
            {
              if (addVariable)
              {
                this.Calculator.Functions.Remove(variable);
              }
            }
          }
        }

        // The symbolic result also evaluates the integrand and the variable, so the returned node
        // carries evaluated arguments.
        Tree res = new Tree(TermType.Function, tree.Term.Name, tree.Term.Position);
        res.Add(this.Calculator.Calculate(argumentFunction));
        res.Add(argument0);
        res.Add(argument1);
        res.Add(this.Calculator.Calculate(argumentVariable));

        return res;
      }

      /// <summary>
      /// Lays out ∫ with the lower bound (tree[1]) at bottom left and the upper bound (tree[2]) at
      /// top left, both in a font shrunk twice. The integrand, the ⅆ glyph and the variable follow
      /// on the centre line of a sign whose height is the ∫ glyph height plus 10.
      /// </summary>
      public override void Draw(Tree tree, FontSize fontSize)
      {
        this.Calculator.Draw(tree[0], fontSize);
        this.Calculator.Draw(tree[1], DrawHelper.ShrinkFontTwice(fontSize));
        this.Calculator.Draw(tree[2], DrawHelper.ShrinkFontTwice(fontSize));
        this.Calculator.Draw(tree[3], fontSize);

        Drawing d0 = tree[0].Drawing;
        Drawing d1 = tree[1].Drawing;
        Drawing d2 = tree[2].Drawing;
        Drawing d3 = tree[3].Drawing;
        double height = this.Calculator.MeasureText("∫", fontSize).Height + 10;
        TextSize measureD = this.Calculator.MeasureText("ⅆ", fontSize);
        double limitFontHeight = this.Calculator.MeasureText("∫", DrawHelper.ShrinkFontTwice(fontSize)).Height;

        d1.X = 6;
        d1.Y = (height - limitFontHeight) + (limitFontHeight * 0.2);

        double t1 = (height - limitFontHeight) + (limitFontHeight * 0.4);
        double t2 = height + (limitFontHeight * 0.2);
        // The lower bound starts at t1, unless it fits between t1 and t2, in which case its bottom
        // aligns with t2.
        d1.Y = (t2 - t1) > d1.Height ? t2 - d1.Height : t1;

        d2.X = 10;
        double dh = -limitFontHeight * 0.2;
        double d2t = limitFontHeight - (limitFontHeight * 0.4);
        // If the upper bound fits between dh and d2t, it starts at dh, which is above 0. Otherwise
        // its bottom aligns with d2t.
        d2.Y = (d2t - dh) > d2.Height ? dh : d2t - d2.Height;

        d0.X = Math.Max(d1.X + d1.Width, d2.X + d2.Width) + 4;
        d0.Y = (height / 2) - d0.VerticalCenter;

        d3.X = d0.X + d0.Width + 4 + measureD.Width + 2;
        d3.Y = (height / 2) - d3.VerticalCenter;

        // dh and a tall integrand can give negative Y values. correct shifts every part and every
        // line of the sign down by the same amount, so the topmost part starts at 0.
        double correct = -Math.Min(d2.Y, Math.Min(d0.Y, d3.Y));
        d0.Y += correct;
        d1.Y += correct;
        d2.Y += correct;
        d3.Y += correct;

        double h = Math.Max(d0.Y + d0.Height, Math.Max(d1.Y + d1.Height, d3.Y + d3.Height));

        tree.Drawing = new Drawing(d3.X + d3.Width, h, 0, (height / 2) + correct);
        tree.Drawing.Texts.Add(d0.X + d0.Width + 4, (height / 2) - measureD.Height / 2 + correct, "ⅆ", fontSize);
        // Three polylines draw the ∫ sign: a hook at the top, the vertical stroke at x 4 and a
        // hook at the bottom.
        tree.Drawing.Lines.Add(new Drawing.Point(8, 2 + correct), new Drawing.Point(6.5, 0 + correct), new Drawing.Point(4, 1 + correct), new Drawing.Point(4, 3 + correct));
        tree.Drawing.Lines.Add(new Drawing.Point(4, 3 + correct), new Drawing.Point(4, (height - 1) - 3 + correct));
        tree.Drawing.Lines.Add(new Drawing.Point(4, (height - 1) - 3 + correct), new Drawing.Point(4, (height - 1) - 1 + correct), new Drawing.Point(1.5, (height - 1) + correct), new Drawing.Point(0, (height - 1) - 2 + correct));
      }

      /// <summary>
      /// Composite Simpson rule on n = 1000 equal panels of width h. s starts with twice the first
      /// midpoint value, and each loop step adds one interior node plus twice the next midpoint. So
      /// 2·s + f(a) + f(b) weights nodes by 2 and midpoints by 4, and times h/6 gives the integral.
      /// This takes 2001 integrand evaluations. Cancelling ends the loop and returns the partial
      /// sum.
      /// </summary>
      protected double IntegrateSimpson(IntegralFunctionMethod function, double a, double b)
      {
        int n = 1000;
        double h = (b - a) / n;
        double s = 2.0 * function(h * 0.5 + a);
        for (int j = 1; j < n && !this.Calculator.CancelCalculation; j++)
        {
          s += function(h * j + a) + 2.0 * function(h * (j + 0.5) + a);
        }

        return (2.0 * s + function(a) + function(b)) * h / 6.0;
      }

      /// <summary>
      /// Maps [a, b] onto [−1, 1] through x = c·t + d, where c is the half-width and d the
      /// midpoint, and sums weights times integrand values. The final c scales the sum back to [a,
      /// b]. levels splits the tables into blocks: block 0 is index 0, counted once, plus indices
      /// 1–3, and block k adds entries levels[k] to levels[k+1]−1. Every entry except index 0 is
      /// sampled at both +t and −t. For a = 0 and b = 4: c = 2, d = 2, and the tolerance 0.000001
      /// becomes 0.0000005.
      /// </summary>
      protected double IntegrateAnalytic(IntegralFunctionMethod function, double a, double b, double targetAbsoluteError)
      {
        double c = 0.5 * (b - a);
        double d = 0.5 * (a + b);
        var t = _doubleExponentialAbscissas;
        var w = _doubleExponentialWeights;

        // The tolerance is divided by c, because the error is measured before the final
        // multiplication by c. A narrow interval keeps the stricter tolerance times c.
        targetAbsoluteError = targetAbsoluteError * Math.Min(c, 1 / c);

        var levels = new int[] { 1, 4, 7, 13, 25, 49, 97, 193 };
        var highestLevel = levels.Length - 1;

        var inew = 0.0;
        var nsub = 1.0;

        double t0;
        double t1 = double.MaxValue;

        //// Zero level
        inew = function(c * t[0] + d) * w[0];
        for (int i = levels[0]; i != levels[1] && !this.Calculator.CancelCalculation; i++)
        {
          inew += w[i] * (function(c * t[i] + d) + function(-c * t[i] + d));
        }

        for (int level = 1; level != highestLevel && !this.Calculator.CancelCalculation; level++)
        {
          double intl;
          double intm;
          double intlw;

          // Each level halves the step: the running estimate is halved, and the new block's sum is
          // added with weight nsub, which is 1/2 at level 1, 1/4 at level 2 and so on.
          nsub = nsub * 0.5;
          intl = 0.0;

          for (int i = levels[level]; i != levels[level + 1] && !this.Calculator.CancelCalculation; i++)
          {
            intl += w[i] * (function(c * t[i] + d) + function(-c * t[i] + d));
          }

          intm = intl * nsub;
          t0 = t1;

          // t1 is the change this level made to the estimate.
          t1 = Math.Abs(0.5 * inew - intm);
          inew = 0.5 * inew + intm;

          // From level 2 on, an exact zero change stops at once, which also keeps Math.Log away
          // from 0. If the ratio of the logarithms of successive changes lies between 1.9 and 2.1,
          // t1·t1 is taken as the error; otherwise t1 is. The loop stops when that error falls
          // under a tenth of the scaled tolerance, and otherwise ends after level 6, the last
          // block in levels.
          if (level != 1)
          {
            if (t1 == 0.0)
            {
              break;
            }

            intlw = Math.Log(t1) / Math.Log(t0);
            if (intlw > 1.9 && intlw < 2.1)
            {
              t0 = t1 * t1;
            }
            else
            {
              t0 = t1;
            }

            if (t0 < 0.1 * targetAbsoluteError)
            {
              break;
            }
          }
        }

        return c * inew;
      }

      /// <summary>
      /// Read in parallel with _doubleExponentialWeights: entry i of each table belongs to the same
      /// node, and the blocks are the ones given by levels in IntegrateAnalytic.
      /// </summary>
      private static double[] _doubleExponentialAbscissas = new double[]
      {
        0.0, 0.9513679640727469, 0.9999774771924616, 0.999999999999957, 0.6742714922484359, 0.9975148564572244,
        0.9999999888756649, 0.3772097381640342, 0.8595690586898966, 0.9870405605073769, 0.9996882640283532, 0.9999992047371147,
        0.9999999999528565, 0.19435700332493544, 0.5391467053879677, 0.7806074389832003, 0.9148792632645746, 0.9739668681956775,
        0.9940555066314022, 0.9990651964557858, 0.999909384695144, 0.9999953160412205, 0.9999998927816124, 0.9999999991427051,
        0.9999999999982322, 0.09792388528783233, 0.2878799327427159, 0.46125354393958573, 0.610273657500639, 0.7310180347925616,
        0.8233170055064024, 0.8898914027842602, 0.9351608575219846, 0.9641121642235473, 0.9814548266773352, 0.9911269924416988,
        0.9961086654375085, 0.9984542087676977, 0.9994514344352746, 0.9998288220728749, 0.9999538710056279, 0.9999894820148185,
        0.9999980171405954, 0.9999996988941526, 0.9999999642390809, 0.9999999967871991, 0.9999999997897329, 0.9999999999903939,
        0.9999999999997081, 0.049055967305077885, 0.14641798429058794, 0.24156631953888366, 0.33314226457763807, 0.41995211127844717,
        0.5010133893793091, 0.5755844906351517, 0.6431767589852047, 0.703550005147142, 0.75669390863373, 0.8027987413432413,
        0.8422192463507568, 0.8754353976304087, 0.9030132815135739, 0.9255686340686127, 0.9437347860527572, 0.9581360227102137,
        0.9693667328969173, 0.977976235186665, 0.9844588311674308, 0.9892484310901339, 0.9927169971968273, 0.9951760261553274,
        0.9968803181281919, 0.9980333363154338, 0.9987935342988059, 0.9992811119217919, 0.9995847503515176, 0.9997679715995609,
        0.9998748650487803, 0.9999350199250824, 0.9999675930679435, 0.9999845199022708, 0.9999929378766629, 0.9999969324491904,
        0.9999987354718659, 0.9999995070057195, 0.9999998188937128, 0.9999999375540783, 0.9999999798745032, 0.9999999939641342,
        0.999999998323362, 0.9999999995707878, 0.9999999998992777, 0.9999999999784553, 0.9999999999958246, 0.9999999999992715,
        0.9999999999998863, 0.02453976357464916, 0.07352512298567129, 0.12222912220155764, 0.17046797238201053, 0.218063473469712,
        0.26484507658344797, 0.310651780552846, 0.35533382516507456, 0.3987541504672378, 0.44078959903390086, 0.48133184611690505,
        0.5202880506912302, 0.5575812282607783, 0.5931503535919531, 0.6269502080510428, 0.6589509917433501, 0.6891377250616677,
        0.7175094674873241, 0.7440783835473473, 0.7688686867682466, 0.7919154923761421, 0.8132636085029739, 0.8329662939194109,
        0.8510840079878488, 0.867683175775646, 0.882834988244669, 0.896614254280076, 0.9090983181630204, 0.9203660530319528,
        0.9304969379971534, 0.9395702239332747, 0.9476641906151531, 0.9548554958050227, 0.9612186151511164, 0.9668253703123558,
        0.9717445415654873, 0.9760415602565767, 0.9797782758006157, 0.9830127914811011, 0.9857993630252835, 0.9881883538007427,
        0.9902262404675277, 0.9919556630026776, 0.993415513169264, 0.9946410557125112, 0.9956640768169531, 0.9965130546402537,
        0.9972133470434688, 0.9977873919589065, 0.9982549161719962, 0.9986331486406774, 0.9989370348335121, 0.999179448934886,
        0.9993714011409377, 0.9995222376512172, 0.9996398313456004, 0.9997307615198084, 0.9998004814311384, 0.9998534727731114,
        0.9998933865475925, 0.9999231701292893, 0.9999451806144587, 0.9999612848078566, 0.9999729464252323, 0.9999813012701207,
        0.9999872212820007, 0.9999913684483449, 0.9999942396276167, 0.9999962033471662, 0.9999975296238052, 0.9999984138109648,
        0.9999989954106899, 0.9999993727073354, 0.9999996139885502, 0.9999997660233324, 0.9999998603712146, 0.9999999180047947,
        0.9999999526426645, 0.999999973113236, 0.9999999850030763, 0.999999991786456, 0.9999999955856336, 0.9999999976732368,
        0.9999999987979835, 0.9999999993917769, 0.9999999996987544, 0.9999999998540561, 0.9999999999308884, 0.9999999999680332,
        0.9999999999855688, 0.9999999999936463, 0.9999999999972741, 0.9999999999988612, 0.9999999999995373, 0.9999999999998171,
        0.9999999999999298
      };

      private static double[] _doubleExponentialWeights = new double[]
      {
        1.5707963267948966, 0.23002239451478868, 0.00026620051375271693, 1.3581784274539091e-12, 0.9659765794123012, 0.018343166989927842,
        2.143120455694304e-07, 1.3896147592472563, 0.531078275428054, 0.0763857435708323, 0.0029025177479013137, 1.198370136317072e-05,
        1.1631165814255782e-09, 1.5232837186347052, 1.193463025849157, 0.7374378483615478, 0.36046141846934365, 0.13742210773316774,
        0.03917500549360078, 0.007742601026064241, 0.0009499468042834687, 6.248255924074409e-05, 1.826332059371066e-06, 1.868728226873641e-08,
        4.9378538776631926e-11, 1.55877335553333, 1.4660144267169657, 1.297475750424978, 1.0816349854900704, 0.8501728564566201,
        0.6304051351647437, 0.44083323627385823, 0.2902406793124542, 0.1793244121107283, 0.1034321542233329, 0.05528968374224058,
        0.027133510013712003, 0.012083543599157953, 0.004816298143928463, 0.0016908739981426396, 0.0005133938240679033, 0.00013205234125609976,
        2.8110164327940134e-05, 4.82371820326155e-06, 6.477756603592972e-07, 6.58351851271834e-08, 4.876006097424062e-09, 2.5216347918530147e-10,
        8.675931414979604e-12, 1.5677814313072218, 1.5438811161769592, 1.4972262225410362, 1.4300083548722997, 1.3452788847662516,
        1.2467012074518578, 1.1382722433763053, 1.0240449331118116, 0.9078793791548954, 0.7932427008205167, 0.6830685163442638,
        0.5796781030877877, 0.4847580912147554, 0.3993847415257171, 0.3240825396115289, 0.2589046395140535, 0.20352399885860176,
        0.15732620348436616, 0.11949741128869593, 0.08910313924094146, 0.0651555334325362, 0.046668208054846616, 0.03269873272660903,
        0.022379471063648477, 0.01493783509605013, 0.00970722373939169, 0.0061300376320830305, 0.0037542509774318345, 0.0022250827064786427,
        0.0012733279447082382, 0.0007018595156842423, 0.0003716669362167776, 0.0001885644297670032, 9.139081749071013e-05, 4.21831838417576e-05,
        1.8481813599879218e-05, 7.659575852520317e-06, 2.9916615878138786e-06, 1.0968835125901265e-06, 3.759541186236063e-07, 1.199244278290277e-07,
        3.543477717142195e-08, 9.649888896108964e-09, 2.409177325647594e-09, 5.482835779709498e-10, 1.130605534749468e-10, 2.098933540451147e-11,
        3.4841937670261058e-12, 1.5700420292795931, 1.564021403773232, 1.552053169845412, 1.5342817381543035, 1.5109197230741698,
        1.482243297885538, 1.4485862549613227, 1.410332971446259, 1.3679105116808965, 1.3217801174437729, 1.2724283455378627,
        1.2203581095793583, 1.1660798699324346, 1.1101031939653403, 1.0529288799552667, 0.9950418040461327, 0.9369046127456679,
        0.8789523455527821, 0.8215880352669647, 0.7651792989089561, 0.710055901205469, 0.6565082461316275, 0.6047867305784036,
        0.5551018780036335, 0.5076251588319081, 0.46249039805536774, 0.4197956684450155, 0.37960556938665163, 0.34195379592301683,
        0.30684590941791695, 0.2742622296890681, 0.24416077786983992, 0.21648020911729618, 0.1911426841334275, 0.16805663794826917,
        0.14711941325785693, 0.12821973363120098, 0.11123999898874454, 0.09605839186518947, 0.08255078811070174, 0.070592469906867,
        0.0600596423586363, 0.050830757572570474, 0.042787652157725675, 0.035816505604196434, 0.029808628117310127, 0.024661087314753284,
        0.020277183817500124, 0.016566786254247574, 0.013446536605285732, 0.010839937168255907, 0.008677330749539181, 0.006895785969066003,
        0.005438899797623999, 0.004256529599017858, 0.0033044669940348304, 0.002544065767529173, 0.0019418357759843675, 0.0014690143599429791,
        0.0011011261134519384, 0.0008175410133246949, 0.0006010398799114742, 0.00043739495615911686, 0.000314972091860212, 0.0002243596520500855,
        0.00015802788400701192, 0.00011002112846666697, 7.568399658620148e-05, 5.1421497447658804e-05, 3.44921247593432e-05, 2.2832118109036146e-05,
        1.4908514031870609e-05, 9.598194128378471e-06, 6.089910032094904e-06, 3.8061983264644897e-06, 2.3421667208528095e-06, 1.4183067155493917e-06,
        8.447375638485986e-07, 4.94582887027542e-07, 2.8449923659159806e-07, 1.6069394579076225e-07, 8.907139514024239e-08, 4.842095019807237e-08,
        2.5799568229535894e-08, 1.3464645522302038e-08, 6.8784610955899e-09, 3.437185674465009e-09, 1.6788897682161906e-09, 8.009978447972966e-10,
        3.729950184305279e-10, 1.6939457789411648e-10, 7.496739757381822e-11, 3.2304464333252366e-11, 1.3542512912336275e-11, 5.518236946817489e-12,
        2.1835922099233607e-12
      };
    }

    #endregion

    #region IntegralDefinite

    /// <summary>
    /// id integrates with IntegrateAnalytic at an absolute tolerance of 0.000001, the same call ida
    /// makes.
    /// </summary>
    public class IntegralDefinite : IntegralDefiniteBase
    {
      public IntegralDefinite(Calculator calculator)
        : base(calculator, "id")
      {
      }

      public override Tree Calculate(Tree tree)
      {
        return this.Integrate(tree, (IntegralFunctionMethod function, double a, double b) =>
        {
          return this.IntegrateAnalytic(function, a, b, 0.000001);
        });
      }
    }

    #endregion

    #region IntegralDefiniteSimpson

    /// <summary>
    /// ids uses the fixed 1000-panel Simpson rule, which takes no tolerance.
    /// </summary>
    public class IntegralDefiniteSimpson : IntegralDefiniteBase
    {
      public IntegralDefiniteSimpson(Calculator calculator)
        : base(calculator, "ids")
      {
      }

      public override Tree Calculate(Tree tree)
      {
        return this.Integrate(tree, this.IntegrateSimpson);
      }
    }

    #endregion

    #region IntegralDefiniteAnalytic

    /// <summary>
    /// ida uses the same algorithm and tolerance as id.
    /// </summary>
    public class IntegralDefiniteAnalytic : IntegralDefiniteBase
    {
      public IntegralDefiniteAnalytic(Calculator calculator)
        : base(calculator, "ida")
      {
      }

      public override Tree Calculate(Tree tree)
      {
        return this.Integrate(tree, (IntegralFunctionMethod function, double a, double b) =>
        {
          return this.IntegrateAnalytic(function, a, b, 0.000001);
        });
      }
    }

    #endregion
  }
}
